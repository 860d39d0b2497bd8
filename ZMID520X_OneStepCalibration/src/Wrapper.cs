/*
 * Exposes a native calibration library for ZMID5201, ZMID5202 and ZMID5203 sensors to .NET through
 * static pass-through methods. Each public method checks the process bitness on every call and
 * forwards its arguments unchanged to the 32-bit or the 64-bit build of the same native entry
 * point. Scalar results come back through ref doubles. Array results are written by native code
 * through pointers to caller-allocated arrays, which the wrapper pins with fixed for the duration
 * of the call. The class keeps no state and enforces no call order, so each method can be called
 * on its own, and the int status returned by native code is passed straight back to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace ZMID520X_OneStepCalibration
{
    /// <summary>
    /// Holds only constants, extern declarations and static forwarding methods, so it is never
    /// instantiated for state.
    /// </summary>
    public class Wrapper
    {
        //Constants
        public const int MAX_NR_POINTS = 5000;
        /// <summary>
        /// Device type codes passed as the zmid_type argument of RawToPercent, PercentToRaw and
        /// OneStepCalibration; the analog, PWM and SENT variants take no device type.
        /// </summary>
        public const int ZMID5201 = 1;
        public const int ZMID5202 = 2;
        public const int ZMID5203 = 3;
        /// <summary>
        /// Flags for the position_slope argument, declared as double because the native signatures
        /// take that argument as a double. The values 0.0 and 1.0 are exactly representable, so
        /// they reach native code without rounding.
        /// </summary>
        public const double INPUT_SLOPE_POSITIVE = 0.0;
        public const double INPUT_SLOPE_NEGATIVE = 1.0;
        /// <summary>
        /// Flags for the reverse_slope argument, also double-typed to match the native signatures.
        /// </summary>
        public const double OUTPUT_SLOPE_SAME = 0.0;
        public const double OUTPUT_SLOPE_REVERSE = 1.0;
        /// <summary>
        /// Flags for the out_mod argument of the offset/slope and one-step functions, and for the
        /// out_mode argument of Pos0_Pos1.
        /// </summary>
        public const double OUT_MOD_LINEAR = 0.0;
        public const double OUT_MOD_MODULO360 = 1.0;

        //Error codes
        public const int SUCCESS = 0;
        /// <summary>
        /// Negative status codes that the int-returning native functions may return; the wrappers
        /// throw no exceptions and do not translate these codes, so callers must compare the
        /// returned value against SUCCESS and these constants themselves.
        /// </summary>
        public const int ERR_INVALID_INPUT = -1;
        public const int ERR_SLOPE = -2;
        public const int ERR_OFFSET = -3;
        public const int ERR_CORR = -4;
        public const int ERR_POS0 = -5;
        public const int ERR_POS1 = -6;
        public const int ERR_A_EQ_B = -7;
        /// <summary>
        /// These two codes sit next to the analog one-step function's inputs (analogValues,
        /// vdd_value), which take no device type.
        /// </summary>
        public const int ERR_INVALID_INPUT_ANA_LESS = -8;
        public const int ERR_INVALID_INPUT_ANA_MORE = -9;

        //Import DLL functions
        [DllImport ("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_GetDllVersion", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_GetDllVersion_32();

        /// <summary>
        /// Both bitness variants are declared under the same entry point name but bound to
        /// different DLL files. P/Invoke resolves a library only on the first call to one of its
        /// functions, so the build that does not match the process is never loaded as long as only
        /// the matching extern is called.
        /// </summary>
        [DllImport ("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_GetDllVersion", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_GetDllVersion_64();
        
        /// <summary>
        /// Converts a single value for the given device type and returns the result directly as a
        /// double, with no status code.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_RawToPercent", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_RawToPercent_32(double raw, int zmid_type);

        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_RawToPercent", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_RawToPercent_64(double raw, int zmid_type);
        
        /// <summary>
        /// Inverse direction of RawToPercent, keyed by the same zmid_type codes.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_PercentToRaw", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_PercentToRaw_32(double percent, int zmid_type);

        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_PercentToRaw", CallingConvention = CallingConvention.StdCall)]
        static extern double ZMID520X_PercentToRaw_64(double percent, int zmid_type);

        /// <summary>
        /// Declared internal rather than private, so other code in the assembly can call it
        /// directly and skip the bitness dispatch. The double[] argument is marshalled as a pointer
        /// to the array's first element for the length of the call, together with an explicit
        /// element count.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_Offset_Slope", CallingConvention = CallingConvention.StdCall)]
        internal static extern int ZMID520X_Offset_Slope_32(double[] spatialangle, int size_spatialangle, 
            double position_slope, double reverse_slope, double out_min, double out_max, double out_mod, 
            ref double offset, ref double offset_reg,
            ref double slope, ref double slope_reg);

        /// <summary>
        /// 64-bit twin of the offset/slope import with an identical parameter list; any change to
        /// one signature has to be made to both.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_Offset_Slope", CallingConvention = CallingConvention.StdCall)]
        internal static extern int ZMID520X_Offset_Slope_64(double[] spatialangle, int size_spatialangle,
            double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
            ref double offset, ref double offset_reg,
            ref double slope, ref double slope_reg);

        /// <summary>
        /// The pos0 and pos1 outputs are raw pointers rather than arrays, so the caller must pin
        /// them. No capacity is passed for either buffer, so the arrays behind them must be at
        /// least as long as whatever the native routine writes.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_Pos0_Pos1", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_Pos0_Pos1_32(double out_mode, 
            double position_slope, double reverse_slope, 
            double[] corr_val, double offset_reg, double slope_reg,
            double[] Spatial_angle_v, int size_spatialangle, 
            double* pos0, double* pos1);

        /// <summary>
        /// 64-bit twin of Pos0_Pos1 with the same pointer outputs.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_Pos0_Pos1", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_Pos0_Pos1_64(double out_mode, 
            double position_slope, double reverse_slope, 
            double[] corr_val, double offset_reg, double slope_reg,
            double[] Spatial_angle_v, int size_spatialangle, 
            double* pos0, double* pos1);

        /// <summary>
        /// corr and corr_reg are output buffers written through raw pointers, with no length passed
        /// for them. Only the input array pos0 comes with a size argument.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_Correction", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_Correction_32(double[] pos0, int size_spatialangle,
                                                 double position_slope, double reverse_slope, 
                                                 double out_min, double out_max,
                                                 double* corr, double* corr_reg);

        /// <summary>
        /// 64-bit twin of the correction import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_Correction", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_Correction_64(double[] pos0, int size_spatialangle,
                                                 double position_slope, double reverse_slope,
                                                 double out_min, double out_max,
                                                 double* corr, double* corr_reg);

        /// <summary>
        /// Takes two scalar clamp inputs and returns three results through ref doubles, so no
        /// pinning is needed for this call.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_Clamps", CallingConvention = CallingConvention.StdCall)]
        static extern int ZMID520X_Clamps_32(double clamp_low_value, double clamp_high_value,
                                        ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// 64-bit twin of the clamp import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_Clamps", CallingConvention = CallingConvention.StdCall)]
        static extern int ZMID520X_Clamps_64(double clamp_low_value, double clamp_high_value,
                                        ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// The parameter list combines the outputs of the separate offset/slope, correction and
        /// clamp functions into one call: ref scalars for offset, slope and clamps, and pointer
        /// buffers for the correction arrays.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_OneStepCalibration", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_32(int zmid_type, double[] spatialangle, int size_spatialangle,
                                                          double position_slope,  double reverse_slope, 
                                                          double out_min, double out_max, double out_mod, 
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// 64-bit twin of the one-step import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_OneStepCalibration", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_64(int zmid_type, double[] spatialangle, int size_spatialangle,
                                                          double position_slope, double reverse_slope,
                                                          double out_min, double out_max, double out_mod, 
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// Same output set as the one-step import, but its input is an array of analog readings
        /// plus a vdd_value, and it takes no zmid_type.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_OneStepCalibration_Analog", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_Analog_32(double[] analogValues, int size_array, double vdd_value,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// 64-bit twin of the analog one-step import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_OneStepCalibration_Analog", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_Analog_64(double[] analogValues, int size_array, double vdd_value,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// Same output layout as the other one-step imports, taking PWM readings as the input
        /// array.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_OneStepCalibration_PWM", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_PWM_32(double[] pwmValues, int size_array,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// 64-bit twin of the PWM one-step import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_OneStepCalibration_PWM", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_PWM_64(double[] pwmValues, int size_array,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// Same output layout again, taking SENT readings as the input array.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_32.dll", EntryPoint = "ZMID520X_OneStepCalibration_SENT", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_SENT_32(double[] sentValues, int size_array,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        /// <summary>
        /// 64-bit twin of the SENT one-step import.
        /// </summary>
        [DllImport("ZMID520X_OneStepCalibration_64.dll", EntryPoint = "ZMID520X_OneStepCalibration_SENT", CallingConvention = CallingConvention.StdCall)]
        static extern unsafe int ZMID520X_OneStepCalibration_SENT_64(double[] sentValues, int size_array,
                                                          double position_slope, double reverse_slope, double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          double* corr, double* corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg);

        // Helper function to determine processor architecture
        private static bool is64Bit()
        {
            // IntPtr.Size reflects the running process, not the operating system. It is 8 in a
            // 64-bit process and 4 in a 32-bit one, so a 32-bit process on a 64-bit OS still
            // selects the _32 library.
            return IntPtr.Size == 8;
        }

        // Get Dll version
        public static double ZMID520X_GetDllVersion()
        {
            // This method tests for the 32-bit case first, while the array-based methods test for
            // 64-bit first. The choice is the same either way, because only two pointer sizes are
            // possible.
            if (!is64Bit())
            {
                return ZMID520X_GetDllVersion_32();
            }
            return ZMID520X_GetDllVersion_64();
        }

        // Raw to % conversion
        public static double ZMID520X_RawToPercent(double raw, int zmid_type)
        {
            // Forwards the value and device type unchanged. An unknown zmid_type is passed through
            // to native code without any check here.
            if (!is64Bit())
            {
                return ZMID520X_RawToPercent_32(raw, zmid_type);
            }
            return ZMID520X_RawToPercent_64(raw, zmid_type);
        }

        // % to Raw conversion
        public static double ZMID520X_PercentToRaw(double percent, int zmid_type)
        {
            // Same dispatch as RawToPercent; the wrapper does not check whether a round trip
            // through both conversions restores the original value.
            if (!is64Bit())
            {
                return ZMID520X_PercentToRaw_32(percent, zmid_type);
            }
            return ZMID520X_PercentToRaw_64(percent, zmid_type);
        }

        /// <summary>
        /// spatialangle is taken by ref, but only the array itself is handed to native code, so the
        /// caller's variable is never reassigned. size_spatialangle is forwarded as given, not
        /// taken from spatialangle.Length, so the caller is responsible for keeping it within the
        /// array's length.
        /// </summary>
        public static int ZMID520X_Offset_Slope(ref double[] spatialangle, int size_spatialangle, 
            double position_slope, double reverse_slope, double out_min, double out_max, double out_mod, 
            ref double offset, ref double offset_reg, ref double slope, ref double slope_reg)
        {
            // If the process is 64-bit, the call goes to the _64 library; otherwise it falls
            // through to the _32 call below.
            if (is64Bit())
            {
                return ZMID520X_Offset_Slope_64(spatialangle, size_spatialangle, position_slope, reverse_slope, out_min, out_max, out_mod, ref offset, ref offset_reg, ref slope, ref slope_reg);
            }
            return ZMID520X_Offset_Slope_32(spatialangle, size_spatialangle, position_slope, reverse_slope, out_min, out_max, out_mod, ref offset, ref offset_reg, ref slope, ref slope_reg);
        }

        // Return Pos_0 and Pos_1 Percentage points
        public static unsafe int ZMID520X_Pos0_Pos1(double out_mode, 
            double position_slope, double reverse_slope, 
            double[] corr_val, double offset_reg, double slope_reg, 
            double[] Spatial_angle_v, int size_spatialangle, 
            ref double[] pos0, ref double[] pos1)
        {
            // Pins both output arrays so the garbage collector cannot move them while native code
            // writes through p0 and p1. Under C# fixed rules, a null or zero-length array yields a
            // null pointer, which is passed on as is. The arrays are unpinned only when the block
            // exits, which is after the native call has returned.
            fixed (double* p0 = pos0, p1 = pos1)
            {
                // The bitness check runs inside the fixed block, so both branches receive the same
                // pinned pointers.
                if (is64Bit())
                {
                    // corr_val and Spatial_angle_v go through as plain arrays marshalled as
                    // pointers, while the outputs go through the pinned p0 and p1. Only
                    // size_spatialangle describes the input length.
                    return ZMID520X_Pos0_Pos1_64(out_mode, position_slope, reverse_slope, 
                                                 corr_val, offset_reg, slope_reg, 
                                                 Spatial_angle_v, size_spatialangle, p0, p1);
                }
                // 32-bit branch with the same argument order; the order must match the import
                // exactly, because several adjacent parameters are doubles and a swap would still
                // compile.
                return ZMID520X_Pos0_Pos1_32(out_mode, position_slope, reverse_slope, 
                                             corr_val, offset_reg, slope_reg, 
                                             Spatial_angle_v, size_spatialangle, p0, p1);
            }
        }

        // Calculate Correction points and regression points
        public static unsafe int ZMID520X_Correction(double[] pos0, int size_spatialangle, 
                                              double position_slope, double reverse_slope, 
                                              double out_min, double out_max, 
                                              ref double[] corr, ref double[] corr_reg)
        {
            // Pins corr and corr_reg so native code can fill them in place. The ref on these array
            // parameters is not needed for that, because the arrays are not replaced and the
            // caller sees the native writes through its own array objects.
            fixed (double* pCorr = corr, pCorrReg = corr_reg)
            {
                if (is64Bit())
                {
                    // pos0 here is an input array, unlike Pos0_Pos1, where pos0 is an output. A
                    // caller can pass the pos0 array filled by Pos0_Pos1 straight in, together
                    // with its element count.
                    return ZMID520X_Correction_64(pos0, size_spatialangle, position_slope, reverse_slope, out_min, out_max, pCorr, pCorrReg);
                }
                // 32-bit branch, forwarding the same pinned pointers.
                return ZMID520X_Correction_32(pos0, size_spatialangle, position_slope, reverse_slope, out_min, out_max, pCorr, pCorrReg);
            }
        }

        // Calculate Clamp values
        public static int ZMID520X_Clamps(double clamp_low_value, double clamp_high_value,
                                   ref double clamp_low, ref double clamp_high, ref double clamp_reg)
        {
            // No arrays are involved, so no fixed block is needed, and the three ref doubles are
            // marshalled back to the caller's variables when the call returns.
            if (is64Bit())
            {
                return ZMID520X_Clamps_64(clamp_low_value, clamp_high_value, ref clamp_low, ref clamp_high, ref clamp_reg);
            }
            // 32-bit branch with the same ref outputs.
            return ZMID520X_Clamps_32(clamp_low_value, clamp_high_value, ref clamp_low, ref clamp_high, ref clamp_reg);
        }

        // OneStep calculation
        public static unsafe int ZMID520X_OneStepCalibration(int zmid_type, double[] spatialangle, int size_spatialangle,
                                                          double position_slope, double reverse_slope,
                                                          double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          ref double[] corr, ref double[] corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg)
        {
            // Only the two correction arrays need pinning; offset, slope and clamp results go
            // through ref doubles, which the marshaller handles without explicit pinning.
            fixed (double* pCorr = corr, pCorrReg = corr_reg)
            {
                if (is64Bit())
                {
                    // Forwards all seventeen arguments in declaration order. Several consecutive
                    // parameters are doubles, so a reordering would still compile but would swap
                    // values silently.
                    return ZMID520X_OneStepCalibration_64(zmid_type, spatialangle, size_spatialangle,
                                                          position_slope, reverse_slope,
                                                          out_min, out_max, out_mod,
                                                          ref offset, ref offset_reg,
                                                          ref slope, ref slope_reg,
                                                          pCorr, pCorrReg,
                                                          ref clamp_low, ref clamp_high, ref clamp_reg);
                }
                // Same forwarding to the 32-bit library; the returned status is the native code's
                // return value, which may be SUCCESS or one of the negative codes above.
                return ZMID520X_OneStepCalibration_32(zmid_type, spatialangle, size_spatialangle,
                                                      position_slope, reverse_slope,
                                                      out_min, out_max, out_mod,
                                                      ref offset, ref offset_reg,
                                                      ref slope, ref slope_reg,
                                                      pCorr, pCorrReg,
                                                      ref clamp_low, ref clamp_high, ref clamp_reg);
            }
        }

        // OneStep calculation for analog input
        public static unsafe int ZMID520X_OneStepCalibration_Analog(double[] analogValues, int size_array, double vdd_value,
                                                          double position_slope, double reverse_slope,
                                                          double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          ref double[] corr, ref double[] corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg)
        {
            // Pins the correction output buffers for the analog variant in the same way as the
            // generic one-step method.
            fixed (double* pCorr = corr, pCorrReg = corr_reg)
            {
                if (is64Bit())
                {
                    // vdd_value is forwarded unchanged right after the input count; the wrapper
                    // does not check it for zero or negative values.
                    return ZMID520X_OneStepCalibration_Analog_64(analogValues, size_array, vdd_value,
                                                          position_slope, reverse_slope,
                                                          out_min, out_max, out_mod,
                                                          ref offset, ref offset_reg,
                                                          ref slope, ref slope_reg,
                                                          pCorr, pCorrReg,
                                                          ref clamp_low, ref clamp_high, ref clamp_reg);
                }
                // 32-bit analog branch; the status may include the analog-specific
                // ERR_INVALID_INPUT_ANA_LESS and ERR_INVALID_INPUT_ANA_MORE codes.
                return ZMID520X_OneStepCalibration_Analog_32(analogValues, size_array, vdd_value,
                                                      position_slope, reverse_slope,
                                                      out_min, out_max, out_mod,
                                                      ref offset, ref offset_reg,
                                                      ref slope, ref slope_reg,
                                                      pCorr, pCorrReg,
                                                      ref clamp_low, ref clamp_high, ref clamp_reg);
            }
        }

        // OneStep calculation for PWM input
        public static unsafe int ZMID520X_OneStepCalibration_PWM(double[] pwmValues, int size_array,
                                                          double position_slope, double reverse_slope,
                                                          double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          ref double[] corr, ref double[] corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg)
        {
            // Same pinning pattern for the PWM variant. size_array is forwarded as given rather
            // than taken from pwmValues.Length.
            fixed (double* pCorr = corr, pCorrReg = corr_reg)
            {
                if (is64Bit())
                {
                    // 64-bit PWM call with the shared one-step output layout.
                    return ZMID520X_OneStepCalibration_PWM_64(pwmValues, size_array,
                                                          position_slope, reverse_slope,
                                                          out_min, out_max, out_mod,
                                                          ref offset, ref offset_reg,
                                                          ref slope, ref slope_reg,
                                                          pCorr, pCorrReg,
                                                          ref clamp_low, ref clamp_high, ref clamp_reg);
                }
                // 32-bit PWM call; its argument order mirrors the 64-bit branch above.
                return ZMID520X_OneStepCalibration_PWM_32(pwmValues, size_array,
                                                      position_slope, reverse_slope,
                                                      out_min, out_max, out_mod,
                                                      ref offset, ref offset_reg,
                                                      ref slope, ref slope_reg,
                                                      pCorr, pCorrReg,
                                                      ref clamp_low, ref clamp_high, ref clamp_reg);
            }
        }

        // OneStep calculation for SENT input
        public static unsafe int ZMID520X_OneStepCalibration_SENT(double[] sentValues, int size_array,
                                                          double position_slope, double reverse_slope,
                                                          double out_min, double out_max, double out_mod,
                                                          ref double offset, ref double offset_reg,
                                                          ref double slope, ref double slope_reg,
                                                          ref double[] corr, ref double[] corr_reg,
                                                          ref double clamp_low, ref double clamp_high, ref double clamp_reg)
        {
            // Same pinning pattern for the SENT variant; the correction buffers stay pinned until
            // the native call returns.
            fixed (double* pCorr = corr, pCorrReg = corr_reg)
            {
                if (is64Bit())
                {
                    // 64-bit SENT call, forwarding the caller's array and count unchanged.
                    return ZMID520X_OneStepCalibration_SENT_64(sentValues, size_array,
                                                          position_slope, reverse_slope,
                                                          out_min, out_max, out_mod,
                                                          ref offset, ref offset_reg,
                                                          ref slope, ref slope_reg,
                                                          pCorr, pCorrReg,
                                                          ref clamp_low, ref clamp_high, ref clamp_reg);
                }
                // 32-bit SENT call; the status code is returned as is, and the ref outputs reflect
                // whatever the native code wrote before returning.
                return ZMID520X_OneStepCalibration_SENT_32(sentValues, size_array,
                                                      position_slope, reverse_slope,
                                                      out_min, out_max, out_mod,
                                                      ref offset, ref offset_reg,
                                                      ref slope, ref slope_reg,
                                                      pCorr, pCorrReg,
                                                      ref clamp_low, ref clamp_high, ref clamp_reg);
            }
        }
    }
}
