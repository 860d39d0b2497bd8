using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HidSharp;
using System.Diagnostics;
using System.Reflection;

namespace EVKComLIB
{
    public class EVKComm

    {
        #region Evaluation Kit constants


        private const int EVK_VID = 0x0426;
        public const int EVK_PID = 0x1234;
        private const int EVK_PID_bootloader = 0xB71D;
        private const int EVK_VID_2 = 0x045b;
        private const int EVK_PID_2 = 0x5678;
        private const int EVK_PID_2_TEST_FW = 0x5679;
        private const int EVK_PID_2_bootloader = 0xC0DE;
        private const int EVK_BIST_PID = 0x1235;

        //Constants
        const byte EVK_READ_CMD = 0x10;
        const byte EVK_WRITE_CMD = 0x11;
        /// <summary>
        /// A 64-byte HID payload. Reports on the wire carry one extra leading report ID byte, which
        /// gives the 65 below.
        /// </summary>
        const int inDataLength = 64;
        const int outDataLenght = 65;    //=inDataLength+1

        /// <summary>
        /// The data area of an outgoing report: 65 minus the report ID, command, function,
        /// sub-command and parameter bytes leaves 60 bytes. This buffer is one byte larger.
        /// </summary>
        const int cmdDataLength = 61;   //= maximum transer data 61 bytes

        #endregion

        #region Attributes
        byte[] au8CapabilitiesArr;
        byte[] au8OutData;
        byte[] au8CmdData;

        int CurrentVID = EVK_VID;
        int CurrentPID = EVK_PID;
        HidSharp.HidDevice currentDevice;

        int TempVID = EVK_VID;
        int TempPID = EVK_PID;

        String commDbgFileName = "CommDebug.txt";
        #endregion



        #region Initializer
        public EVKComm()
        {
            // The capability array is indexed by function code, so every function code must be
            // below 64.
            au8CapabilitiesArr = new byte[inDataLength];
            au8OutData = new byte[outDataLenght];
            au8CmdData = new byte[cmdDataLength];


            currentDevice = null;
        }

        #endregion

        #region VersionData
        public string GetLibVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        #endregion


        #region DIFF_ADC Functions

        /// <summary>
        /// Function to open and start ADC measurements
        /// </summary>
        /// <param name="DualMode">(bool) Acquisition Mode : false for Single-tone / true for Dual-tone Mode</param>
        /// <param name="TriggerMode">(bool) Acquisition Trigger Mode : false for Free-Run / true for Trigger Mode</param>
        /// <returns>True if success, false if error</returns>

        public bool DIFF_ADC_Open(bool DualMode, bool TriggerMode, bool SingleEnded)
        {
            // SingleEnded is passed through, but it is not placed in the command bytes.
            return DIFF_ADC_StartStop((DualMode == true) ? ADC_STATES.ADC_START_DUAL : ADC_STATES.ADC_START_SINGLE, (TriggerMode == true) ? ADC_RUNMODES.ADC_RUNMODE_TRIGGER : ADC_RUNMODES.ADC_RUNMODE_FREERUN, SingleEnded);
        }
        /// <summary>
        /// Data byte 0 is the start/stop state and byte 1 is the run mode. Sub-command 0 is shared
        /// with the live read.
        /// </summary>
        bool DIFF_ADC_StartStop(ADC_STATES eCMD, ADC_RUNMODES runmode, bool SingleEnded)
        {
            clearCmdData();
            au8CmdData[0] = (byte)eCMD;
            au8CmdData[1] = (byte)runmode;

            return Write(eEVKCapabilities.FUNC_DIFF_ADC, (byte)0, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to close and stop ADC measurements
        /// </summary>
        /// <returns>True if success, false if error</returns>
        public bool DIFF_ADC_Close()
        {

            return DIFF_ADC_StartStop(ADC_STATES.ADC_STOP, ADC_RUNMODES.ADC_RUNMODE_FREERUN, false);
        }

        /// <summary>
        /// Function to Read ADCs
        /// </summary>
        /// <returns>FPGA +- ADCs Data and status</returns>
        public int[] DIFF_ADC_Read()
        {
            int[] u32ADC = null;
            uint u32;

            clearCmdData();
            byte[] adcVal = Read(eEVKCapabilities.FUNC_DIFF_ADC, (byte)0, (byte)0, au8CmdData);

            // Read returns either null or exactly 64 bytes, so the fixed offsets up to 49 are in
            // range whenever this passes. The result is null on any failure.
            if (adcVal != null)
                if (adcVal.Length >= 8)
                {
                    // 12 signed 32-bit channels take bytes 0..47. Byte 48 is the status and byte
                    // 49 is the valid count, as single unsigned bytes.
                    u32ADC = new int[14];

                    // Each value is a big-endian 32-bit word. Casting through uint to int
                    // reinterprets it as two's complement, so 0xFFFFFFFF gives -1.
                    u32 = ((uint)adcVal[0] << 24) | ((uint)adcVal[1] << 16) | ((uint)adcVal[2] << 8) | (adcVal[3]);
                    u32ADC[0] = (int)u32; //S1P

                    u32 = ((uint)adcVal[4] << 24) | ((uint)adcVal[5] << 16) | ((uint)adcVal[6] << 8) | adcVal[7];
                    u32ADC[1] = (int)u32;//S1N
                    u32 = ((uint)adcVal[8] << 24) | ((uint)adcVal[9] << 16) | ((uint)adcVal[10] << 8) | adcVal[11];
                    u32ADC[2] = (int)u32;//S2P
                    u32 = ((uint)adcVal[12] << 24) | ((uint)adcVal[13] << 16) | ((uint)adcVal[14] << 8) | adcVal[15];
                    u32ADC[3] = (int)u32;//S2N
                    u32 = ((uint)adcVal[16] << 24) | ((uint)adcVal[17] << 16) | ((uint)adcVal[18] << 8) | adcVal[19];
                    u32ADC[4] = (int)u32;//C1P

                    u32 = ((uint)adcVal[20] << 24) | ((uint)adcVal[21] << 16) | ((uint)adcVal[22] << 8) | adcVal[23];
                    u32ADC[5] = (int)u32;//C1N
                    u32 = ((uint)adcVal[24] << 24) | ((uint)adcVal[25] << 16) | ((uint)adcVal[26] << 8) | adcVal[27];
                    u32ADC[6] = (int)u32;//C2P
                    u32 = ((uint)adcVal[28] << 24) | ((uint)adcVal[29] << 16) | ((uint)adcVal[30] << 8) | adcVal[31];
                    u32ADC[7] = (int)u32;//C2N
                    u32 = ((uint)adcVal[32] << 24) | ((uint)adcVal[33] << 16) | ((uint)adcVal[34] << 8) | adcVal[35];
                    u32ADC[8] = (int)u32;//E1P

                    u32 = ((uint)adcVal[36] << 24) | ((uint)adcVal[37] << 16) | ((uint)adcVal[38] << 8) | adcVal[39];
                    u32ADC[9] = (int)u32;//E1N
                    u32 = ((uint)adcVal[40] << 24) | ((uint)adcVal[41] << 16) | ((uint)adcVal[42] << 8) | adcVal[43];
                    u32ADC[10] = (int)u32;//E2P
                    u32 = ((uint)adcVal[44] << 24) | ((uint)adcVal[45] << 16) | ((uint)adcVal[46] << 8) | adcVal[47];
                    u32ADC[11] = (int)u32;//E2N
                    u32ADC[12] = adcVal[48];//Current Status
                    u32ADC[13] = adcVal[49];//Number of Sin or Cos ADCs that are valid
                }

            return u32ADC;
        }

        /// <summary>
        /// Function to Read 1 Second of ADCs
        /// </summary>
        /// <returns>True if success, false if error</returns>
        public bool DIFF_ADC_Record_1sec()
        {

            clearCmdData();
            return Write(eEVKCapabilities.FUNC_DIFF_ADC, (byte)1, (byte)0, au8CmdData);



        }
        /// <summary>
        /// Function Set up trigger parameters
        /// </summary>
        /// <param name="samplerate">0: 25kHz, 1: 10kHz, 2: 5kHz, 3: 2.5kHz, 4: 1kHz</param>
        /// <param name="samples">0-65535 Number of Sample</param>
        /// <param name="triggerMode">Trigger mode : 0 for No Trigger, 1 for SIN Trigger, 2 for COS Trigger</param>
        /// <returns></returns>
        public bool DIFF_ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode)
        {
            clearCmdData();
            au8CmdData[0] = (byte)samplerate;
            // The firmware takes the sample count in units of 50, rounded up, in one byte. For
            // example, 1000 gives 20 and 1001 gives 21. Only counts up to 12750 (255 × 50) fit in
            // the byte.
            au8CmdData[1] = (byte)System.Math.Ceiling(samples / 50.0);
            au8CmdData[2] = (byte)triggerMode;
            return Write(eEVKCapabilities.FUNC_DIFF_ADC, (byte)3, (byte)0, au8CmdData);

        }



        /// <summary>
        /// Function to Read 10000 ADCs
        /// </summary>
        /// <param name="Rec_Channel"></param>
        /// <returns></returns>
        private short[] DIFF_ADC_ReadRecordedData(ADC_DATARECORDS Rec_Channel)
        {



            short[] k_au16Data = new short[10000];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;

            clearCmdData();
            // This is a 65-byte copy of the last report, used as the data block. Read forwards its
            // first 60 bytes, so bytes 3..59 carry over whatever the previous report held.
            byte[] Rec_Addr = au8OutData.ToArray();
            Rec_Addr[0] = (byte)Rec_Channel;

            // 313 requests of one 64-byte report each: 312 × 32 samples + 16 = 10000 samples.
            for (offset = 0; offset != 313; offset++)
            {
                // The block index goes out big-endian in data bytes 1 and 2. Data byte 0 selects
                // the recorded channel.
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                var recData = Read(eEVKCapabilities.FUNC_DIFF_ADC, 0x02, 0, Rec_Addr);

                if (offset < 312)
                {
                    expected = 32; //each loop capture 32 rec data
                }
                else
                {
                    expected = 16; //at the last loop, only 16 rec data were captured
                }
                for (count = 0; count != expected; count++)
                {
                    // Each sample is a big-endian 16-bit word. 32 samples fill the whole 64-byte
                    // reply. A null reply throws here, since recData is not checked.
                    k_au16Data[outindex + count] = (short)((recData[count * 2] << 8) | (recData[count * 2 + 1]));
                }
                outindex = outindex + expected;
            }
            return k_au16Data;
        }

        /// <summary>
        /// Function to Read 10000 ADCs
        /// </summary>
        /// <param name="Rec_Channel"></param>
        /// <param name="samples"> Sample count</param>
        /// <returns></returns>
        private short[] DIFF_ADC_ReadRecordedData(ADC_DATARECORDS Rec_Channel, int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            // Requests above 10000 are clamped, because the recording holds at most 10000 samples
            // per channel.
            if (samples > 10000)
            {
                samples = 10000;
            }

            // The sample count is rounded up to whole 32-sample blocks. For example, 100 samples
            // means 4 requests and a 128-entry result. 10000 means 313 requests, where the last
            // block yields 16, so the array is capped at exactly 10000.
            int loopCount = (int)System.Math.Ceiling((double)(samples) / 32);
            int dataSize = loopCount * 32;
            if (dataSize > 10000)
                dataSize = 10000;
            ////must be a multiple of 32!

            short[] k_au16Data = new short[dataSize];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;


            clearCmdData();
            // Data bytes 0..2 are set below (channel, block high byte, block low byte). The rest
            // is carried over from the previous report.
            byte[] Rec_Addr = au8OutData.ToArray();
            Rec_Addr[0] = (byte)Rec_Channel;
            for (offset = 0; offset != loopCount; offset++)
            {
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                var recData = Read(eEVKCapabilities.FUNC_DIFF_ADC, 0x02, 0, Rec_Addr);

                // Only block 312 is short (16 samples). With fewer than 313 blocks, every block
                // returns a full 32.
                if (offset < 312)
                {
                    expected = 32; //each loop capture 32 rec data
                }
                else
                {
                    expected = 16; //at the last loop, only 16 rec data were captured
                }
                for (count = 0; count != expected; count++)
                {
                    k_au16Data[outindex + count] = (short)((recData[count * 2] << 8) | (recData[count * 2 + 1]));
                }
                outindex = outindex + expected;
            }
            return k_au16Data;
        }

        /// <summary>
        /// Function to Read 10000 ADCs #SIN3+ SIN1-, SIN2+, SIN2-, CSO1+, COS1-, COS2+, COS2-
        /// </summary>
        /// <param name="samples"> Sample count</param>
        /// <returns></returns>
        public ushort[,] DIFF_ADC_Read_ALL(uint samples = 10000)

        {

            if (samples > 10000)
            {
                samples = 10000;
            }

            // Each request returns 16 samples of 4 bytes, since two channels are interleaved per
            // sample. For example, 10000 samples needs 625 requests. A zero sample count means no
            // requests and an empty 4×0 array.
            int loopCount = (int)System.Math.Ceiling((double)(samples) / 16);
            int dataSize = loopCount * 16;

            if (dataSize > 10000)
                dataSize = 10000;

            ushort[,] k_au16Data = new ushort[4, dataSize];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;


            clearCmdData();
            byte[] Rec_Addr = au8OutData.ToArray();
            byte[] recDataP;
            byte[] recDataN;
            Stopwatch stopWatch = new Stopwatch();
            // 0.01 × Stopwatch.Frequency ticks is a 10 ms minimum spacing between requests. The
            // wait is a busy loop, so it holds a CPU core for the whole transfer.
            double delayTicks = Math.Round(0.01 * Stopwatch.Frequency, MidpointRounding.AwayFromZero);

            for (offset = 0; offset != loopCount; offset++)
            {
                // The stopwatch is restarted before each request, so the 10 ms are counted from
                // the start of that request, including its own USB round trip.
                stopWatch.Restart();
                // Channel selector 0x02 for the first request and 0x03 for the second. The block
                // index bytes set here are reused by both.
                Rec_Addr[0] = 0x02; //SIN_Plus
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                recDataP = Read(eEVKCapabilities.FUNC_DIFF_ADC, 0x02, 0, Rec_Addr);

                // This waits out the rest of the 10 ms before the second channel request.
                do { } while (stopWatch.ElapsedTicks < delayTicks);
                stopWatch.Restart();
                Rec_Addr[0] = 0x03; //SIN_Minus
                recDataN = Read(eEVKCapabilities.FUNC_DIFF_ADC, 0x02, 0, Rec_Addr);

                do { } while (stopWatch.ElapsedTicks < delayTicks);
                if (offset < 312)
                {
                    expected = 16; //each loop capture 16 rec data
                }
                else
                {
                    expected = 8; //at the last loop, only 8 rec data were captured
                }
                // If either reply fails, the whole result is discarded and null is returned, not a
                // partly filled array.
                if (recDataP != null && recDataN != null)
                {
                    for (count = 0; count != expected; count++)
                    {
                        // Bytes 0-1 of each 4-byte sample go to rows 0 and 1 (from the P and N
                        // replies). Bytes 2-3 go to rows 2 and 3.
                        k_au16Data[0, outindex + count] = (ushort)((recDataP[count * 4] << 8) | (recDataP[count * 4 + 1]));
                        k_au16Data[1, outindex + count] = (ushort)((recDataN[count * 4] << 8) | (recDataN[count * 4 + 1]));
                        k_au16Data[2, outindex + count] = (ushort)((recDataP[count * 4 + 2] << 8) | (recDataP[count * 4 + 3]));
                        k_au16Data[3, outindex + count] = (ushort)((recDataN[count * 4 + 2] << 8) | (recDataN[count * 4 + 3]));
                    }
                }
                else
                {
                    return null;
                }

                outindex = outindex + expected;
            }
            stopWatch.Stop();

            return k_au16Data;
        }
        /// <summary>
        /// Function to Read 10000 SIN ADCs %% No events
        /// </summary>
        /// <returns>10000 SIN ADCs</returns>
        public short[] DIFF_ADC_Read_RecSIN() //RecodingInterval =0 update every 100ms;
        {
            // This parameterless overload is the one chosen by a call with no arguments, in
            // preference to the overload with a defaulted samples parameter.
            return DIFF_ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_SIN);
        }
        /// <summary>
        /// Function to Read 10000 COS ADCs
        /// </summary>
        /// <returns>10000 COS  </returns>
        public short[] DIFF_ADC_Read_RecCOS() //RecodingInterval =0 update every 100ms;
        {
            return DIFF_ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_COS);
        }

        /// <summary>
        /// Function to Read 10000 SIN ADCs %% No events
        /// </summary>
        /// <param name="samples">Sample Count</param>
        /// <returns>10000 SIN ADCs</returns>
        public short[] DIFF_ADC_Read_RecSIN(int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            return DIFF_ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_SIN, samples);
        }

        /// <summary>
        /// Function to Read 10000 COS ADCs %% No events
        /// </summary>
        /// <param name="samples">Sample Count</param>
        /// <returns>10000 COS ADCs</returns>
        public short[] DIFF_ADC_Read_RecCOS(int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            return DIFF_ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_COS, samples);
        }
        public uint DIFF_ADC_Get_Sample_Num()
        {
            uint sample_num;
            // A null reply throws on indexing and lands in the catch, so 0 means either no samples
            // or no reply.
            try
            {
                // This sends whatever au8CmdData currently holds, since it is not cleared first.
                // Sub-command 4 reads the sample counter.
                var adcVal = Read(eEVKCapabilities.FUNC_DIFF_ADC, 0x04, 0, au8CmdData);
                sample_num = ((uint)adcVal[0] << 24) | ((uint)adcVal[1] << 16) | ((uint)adcVal[2] << 8) | (adcVal[3]);

            }
            catch
            {
                return 0;
            }
            return sample_num;
        }
        #endregion

        #region QuadDecoder Function
        /// <summary>
        /// Function to open and start Quad decoder
        /// </summary>
        /// <returns>True if function succeeds, false if error.</returns>
        public bool QuadDecoder_Open(byte PulsesPerRotation)
        {
            clearCmdData();
            au8CmdData[0] = PulsesPerRotation;
            return Write(eEVKCapabilities.FUNC_QUAD_DEC, (byte)0, (byte)0, au8CmdData);
        }
        /// <summary>
        /// Function to close Quad decoder
        /// </summary>
        /// <returns>True if function succeeds, false if error.</returns>
        public bool QuadDecoder_Close()
        {
            // Nothing is sent to the board. This always returns true.
            return true;
        }

        /// <summary>
        /// Function to read count of Quad decoder
        /// </summary>
        /// <returns>Quad decoder count</returns>
        public short QuadDecoder_GetCount()
        {
            short retVal = 0;
            clearCmdData();
            var qCount = Read(eEVKCapabilities.FUNC_QUAD_DEC, (byte)1, (byte)0, au8CmdData);
            if (qCount != null)
                if (qCount.Length >= 2)
                    retVal = (short)((qCount[0] << 8) | (qCount[1]));

            return retVal;

        }

        /// <summary>
        /// Function to read Quad Decoder Angle. Assuming Single-Turn 12-bit resolution
        /// </summary>
        /// <returns>Calculated Angle at degree.</returns>
        public int QuadDecoder_GetAngle()
        {
            int retVal = 0;
            clearCmdData();
            var qAngle = Read(eEVKCapabilities.FUNC_QUAD_DEC, (byte)2, (byte)0, au8CmdData);
            if (qAngle != null)
                if (qAngle.Length >= 4)
                {
                    // This reads a big-endian 32-bit value. The result is 0 on failure.
                    retVal = ((qAngle[0] << 24) | (qAngle[1] << 16) | (qAngle[2] << 8) | (qAngle[3]));
                }

            return retVal;
        }

        #endregion

        #region ADC Functions (Channel1/2, SIN+,SIN-,COS+,COS-)

        /// <summary>
        /// Function to open and start ADC measurements
        /// </summary>
        /// <param name="DualMode">(bool) Acquisition Mode : false for Single-tone / true for Dual-tone Mode</param>
        /// <param name="TriggerMode">(bool) Acquisition Trigger Mode : false for Free-Run / true for Trigger Mode</param>
        /// <param name="SingleEnded">(bool) 
        /// OBSOLATE: The parameter is not used because this function is not supported by the firmware.
        /// SingleEnded Mode : false for Differential Mode / true for Single-Ended
        /// 
        /// </param>
        /// <returns>True if success, false if error</returns>
        public bool ADC_Open(bool DualMode, bool TriggerMode, bool SingleEnded)
        {
            return ADC_StartStop((DualMode == true) ? ADC_STATES.ADC_START_DUAL : ADC_STATES.ADC_START_SINGLE, (TriggerMode == true) ? ADC_RUNMODES.ADC_RUNMODE_TRIGGER : ADC_RUNMODES.ADC_RUNMODE_FREERUN, SingleEnded);
        }

        /// <summary>
        /// Function to start or stop ADC measurements
        /// </summary>
        /// <param name="eCMD">(ADC_STATES) ADC STATE: ADC_START_DUAL, ADC_START_SINGLE, ADC_STOP </param>
        /// <param name="runmode">(ADC_RUNMODES) ADC_RUNMODE_FREERUN, ADC_RUNMODE_TRIGGER</param>
        /// <param name="SingleEnded">(bool) 
        /// OBSOLATE: The parameter is not used because this function is not supported by the firmware.
        /// SingleEnded Mode : false for Differential Mode / true for Single-Ended
        /// </param>
        /// <returns>True if success, false if error</returns>
        bool ADC_StartStop(ADC_STATES eCMD, ADC_RUNMODES runmode, bool SingleEnded)
        {
            clearCmdData();
            au8CmdData[0] = (byte)eCMD;
            au8CmdData[1] = (byte)runmode;

            return Write(eEVKCapabilities.FUNC_ADC, (byte)0, (byte)0, au8CmdData);

        }

        /// <summary>
        /// Function to close and stop ADC measurements
        /// </summary>
        /// <returns>True if success, false if error</returns>
        public bool ADC_Close()
        {

            return ADC_StartStop(ADC_STATES.ADC_STOP, ADC_RUNMODES.ADC_RUNMODE_FREERUN, false);

        }

        /// <summary>
        /// Function to Read ADCs.
        /// </summary>
        /// <returns></returns>
        public int[] ADC_Read()
        {
            int[] u32ADC = null;
            uint u32;

            clearCmdData();
            byte[] adcVal = Read(eEVKCapabilities.FUNC_ADC, (byte)0, (byte)0, au8CmdData);

            if (adcVal != null)
                if (adcVal.Length >= 8)
                {
                    u32ADC = new int[14];

                    // The layout is the same as DIFF_ADC_Read: 12 big-endian 32-bit words, then a
                    // status byte at 48 and a count byte at 49.
                    u32 = ((uint)adcVal[0] << 24) | ((uint)adcVal[1] << 16) | ((uint)adcVal[2] << 8) | (adcVal[3]);
                    u32ADC[0] = (int)u32; //CHip1P

                    u32 = ((uint)adcVal[4] << 24) | ((uint)adcVal[5] << 16) | ((uint)adcVal[6] << 8) | adcVal[7];
                    u32ADC[1] = (int)u32;//CHip1N
                    u32 = ((uint)adcVal[8] << 24) | ((uint)adcVal[9] << 16) | ((uint)adcVal[10] << 8) | adcVal[11];
                    u32ADC[2] = (int)u32;//Chip2P
                    u32 = ((uint)adcVal[12] << 24) | ((uint)adcVal[13] << 16) | ((uint)adcVal[14] << 8) | adcVal[15];
                    u32ADC[3] = (int)u32;//Chip2N
                    u32 = ((uint)adcVal[16] << 24) | ((uint)adcVal[17] << 16) | ((uint)adcVal[18] << 8) | adcVal[19];
                    u32ADC[4] = (int)u32;//S1P

                    u32 = ((uint)adcVal[20] << 24) | ((uint)adcVal[21] << 16) | ((uint)adcVal[22] << 8) | adcVal[23];
                    u32ADC[5] = (int)u32;//S1N
                    u32 = ((uint)adcVal[24] << 24) | ((uint)adcVal[25] << 16) | ((uint)adcVal[26] << 8) | adcVal[27];
                    u32ADC[6] = (int)u32;//S2P
                    u32 = ((uint)adcVal[28] << 24) | ((uint)adcVal[29] << 16) | ((uint)adcVal[30] << 8) | adcVal[31];
                    u32ADC[7] = (int)u32;//S2N
                    u32 = ((uint)adcVal[32] << 24) | ((uint)adcVal[33] << 16) | ((uint)adcVal[34] << 8) | adcVal[35];
                    u32ADC[8] = (int)u32;//C1P

                    u32 = ((uint)adcVal[36] << 24) | ((uint)adcVal[37] << 16) | ((uint)adcVal[38] << 8) | adcVal[39];
                    u32ADC[9] = (int)u32;//C1N
                    u32 = ((uint)adcVal[40] << 24) | ((uint)adcVal[41] << 16) | ((uint)adcVal[42] << 8) | adcVal[43];
                    u32ADC[10] = (int)u32;//C2P
                    u32 = ((uint)adcVal[44] << 24) | ((uint)adcVal[45] << 16) | ((uint)adcVal[46] << 8) | adcVal[47];
                    u32ADC[11] = (int)u32;//C2N
                    u32ADC[12] = (int)adcVal[48];//Current Status
                    u32ADC[13] = (int)adcVal[49];//Number of Sin or Cos ADCs that are valid
                }



            return u32ADC;
        }
        /// <summary>
        /// Function to Read 1 Second of ADCs
        /// </summary>
        /// <returns>True if success, false if error</returns>
        public bool ADC_Record_1sec()
        {

            clearCmdData();

            return Write(eEVKCapabilities.FUNC_ADC, (byte)1, (byte)0, au8CmdData);

        }
        /// <summary>
        /// Function Set up trigger parameters
        /// </summary>
        /// <param name="samplerate">0: 25kHz, 1: 10kHz, 2: 5kHz, 3: 2.5kHz, 4: 1kHz</param>
        /// <param name="samples">0-65535 Number of Sample</param>
        /// <param name="triggerMode">Trigger mode : 0 for No Trigger, 1 for SIN Trigger, 2 for COS Trigger</param>
        /// <returns></returns>
        public bool ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode)
        {
            clearCmdData();
            au8CmdData[0] = (byte)samplerate;
            // Sample count is sent in units of 50, rounded up, in one byte, so only values up to
            // 12750 fit. For example, 2500 gives 50.
            au8CmdData[1] = (byte)System.Math.Ceiling(samples / 50.0);
            au8CmdData[2] = (byte)triggerMode;
            return Write(eEVKCapabilities.FUNC_ADC, (byte)3, (byte)0, au8CmdData);

        }


        /// <summary>
        /// Function to Read 10000 ADCs
        /// </summary>
        /// <param name="Rec_Channel"></param>
        /// <returns></returns>
        private short[] ADC_ReadRecordedData(ADC_DATARECORDS Rec_Channel)
        {



            short[] k_au16Data = new short[10000];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;

            clearCmdData();
            byte[] Rec_Addr = au8OutData.ToArray();
            Rec_Addr[0] = (byte)Rec_Channel;

            for (offset = 0; offset != 313; offset++)
            {
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                var recData = Read(eEVKCapabilities.FUNC_ADC, 0x02, 0, Rec_Addr);

                if (offset < 312)
                {
                    expected = 32; //each loop capture 32 rec data
                }
                else
                {
                    expected = 16; //at the last loop, only 16 rec data were captured
                }
                for (count = 0; count != expected; count++)
                {
                    k_au16Data[outindex + count] = (short)((recData[count * 2] << 8) | (recData[count * 2 + 1]));
                }
                outindex = outindex + expected;
            }
            return k_au16Data;
        }

        /// <summary>
        /// Function to Read 10000 ADCs
        /// </summary>
        /// <param name="Rec_Channel"></param>
        /// <param name="samples"> Sample count</param>
        /// <returns></returns>
        private short[] ADC_ReadRecordedData(ADC_DATARECORDS Rec_Channel, int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            if (samples > 10000)
            {
                samples = 10000;
            }

            int loopCount = (int)System.Math.Ceiling((double)(samples) / 32);
            int dataSize = loopCount * 32;
            if (dataSize > 10000)
                dataSize = 10000;
            ////must be a multiple of 32!

            short[] k_au16Data = new short[dataSize];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;


            clearCmdData();
            byte[] Rec_Addr = au8OutData.ToArray();
            Rec_Addr[0] = (byte)Rec_Channel;
            for (offset = 0; offset != loopCount; offset++)
            {
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                var recData = Read(eEVKCapabilities.FUNC_ADC, 0x02, 0, Rec_Addr);

                if (offset < 312)
                {
                    expected = 32; //each loop capture 32 rec data
                }
                else
                {
                    expected = 16; //at the last loop, only 16 rec data were captured
                }
                for (count = 0; count != expected; count++)
                {
                    k_au16Data[outindex + count] = (short)((recData[count * 2] << 8) | (recData[count * 2 + 1]));
                }
                outindex = outindex + expected;
            }
            return k_au16Data;
        }

        /// <summary>
        /// Function to Read 10000 ADCs
        /// </summary>
        /// <param name="samples"> Sample count</param>
        /// <returns></returns>
        public ushort[,] ADC_Read_ALL(uint samples = 10000)

        {

            if (samples > 10000)
            {
                samples = 10000;
            }

            // This reads two channels of 32 samples each per block. Rounding matches the
            // single-channel reader: 100 samples means 4 blocks and 128 columns.
            int loopCount = (int)System.Math.Ceiling((double)(samples) / 32);
            int dataSize = loopCount * 32;

            if (dataSize > 10000)
                dataSize = 10000;

            ushort[,] k_au16Data = new ushort[2, dataSize];
            int expected = 0;
            int outindex = 0;
            int count = 0;
            int offset = 0;


            clearCmdData();
            byte[] Rec_Addr = au8OutData.ToArray();
            byte[] recDataP;
            byte[] recDataN;
            Stopwatch stopWatch = new Stopwatch();
            double delayTicks = Math.Round(0.01 * Stopwatch.Frequency, MidpointRounding.AwayFromZero);

            for (offset = 0; offset != loopCount; offset++)
            {
                stopWatch.Restart();
                // Selector 0x00 fills row 0 and selector 0x01 fills row 1. Each is 16-bit
                // big-endian per sample.
                Rec_Addr[0] = 0x00; //SIN_Plus
                Rec_Addr[1] = (byte)(offset >> 8 & 0xFF);
                Rec_Addr[2] = (byte)(offset & 0xFF);
                recDataP = Read(eEVKCapabilities.FUNC_ADC, 0x02, 0, Rec_Addr);

                do { } while (stopWatch.ElapsedTicks < delayTicks);
                stopWatch.Restart();
                Rec_Addr[0] = 0x01; //SIN_Minus
                recDataN = Read(eEVKCapabilities.FUNC_ADC, 0x02, 0, Rec_Addr);

                do { } while (stopWatch.ElapsedTicks < delayTicks);
                if (offset < 312)
                {
                    expected = 32; //each loop capture 32 rec data
                }
                else
                {
                    expected = 16; //at the last loop, only 16 rec data were captured
                }
                // A failed reply on either channel returns null for the whole read.
                if (recDataP != null && recDataN != null)
                {
                    for (count = 0; count != expected; count++)
                    {
                        k_au16Data[0, outindex + count] = (ushort)((recDataP[count * 2] << 8) | (recDataP[count * 2 + 1]));
                    }
                    for (count = 0; count != expected; count++)
                    {
                        k_au16Data[1, outindex + count] = (ushort)((recDataN[count * 2] << 8) | (recDataN[count * 2 + 1]));
                    }
                }
                else
                {
                    return null;
                }

                outindex = outindex + expected;
            }
            stopWatch.Stop();

            return k_au16Data;
        }
        /// <summary>
        /// Function to Read 10000 SIN ADCs %% No events
        /// </summary>
        /// <returns>10000 SIN ADCs</returns>
        public short[] ADC_Read_RecSIN() //RecodingInterval =0 update every 100ms;
        {
            return ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_SIN);
        }
        /// <summary>
        /// Function to Read 10000 COS ADCs
        /// </summary>
        /// <returns>10000 COS  </returns>
        public short[] ADC_Read_RecCOS() //RecodingInterval =0 update every 100ms;
        {
            return ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_COS);
        }

        /// <summary>
        /// Function to Read 10000 SIN ADCs %% No events
        /// </summary>
        /// <param name="samples">Sample Count</param>
        /// <returns>10000 SIN ADCs</returns>
        public short[] ADC_Read_RecSIN(int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            return ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_SIN, samples);
        }

        /// <summary>
        /// Function to Read 10000 COS ADCs %% No events
        /// </summary>
        /// <param name="samples">Sample Count</param>
        /// <returns>10000 COS ADCs</returns>
        public short[] ADC_Read_RecCOS(int samples = 10000) //RecodingInterval =0 update every 100ms;
        {
            return ADC_ReadRecordedData(ADC_DATARECORDS.ADC_READ_REC_COS, samples);
        }

        public uint ADC_Get_Sample_Num()
        {
            uint sample_num;
            // A failed read gives 0, the same as an empty recording.
            try
            {
                var adcVal = Read(eEVKCapabilities.FUNC_ADC, 0x04, 0, au8CmdData);
                sample_num = ((uint)adcVal[0] << 24) | ((uint)adcVal[1] << 16) | ((uint)adcVal[2] << 8) | (adcVal[3]);

            }
            catch
            {
                return 0;
            }
            return sample_num;
        }
        #endregion


        #region BIST Function

        /// <summary>
        /// Function to get ZSSC3213 Software Part Built-In Self TEST Results
        /// </summary>
        /// <returns>Bit0: CHIP1 Internal Test, Bit1: CHIP2 Internal Test, Bit2: CHIP1&2 External Test, Bit3: ADC Test 
        /// 4'b1111: PASS, others: Error codes </returns>
        public UInt16 GetBISTResults()
        {
            clearCmdData();
            var res = Read(eEVKCapabilities.FUNC_BIST, 0, 0, au8CmdData);
            // Unlike the ADC values, this result is little-endian: byte 0 is the low byte. A null
            // reply throws here.
            return (UInt16)((res[1] << 8) | res[0]);
        }
        #endregion

        #region cJTAG Functions
        /// <summary>
        /// Function to put device to programing mode
        /// </summary>
        /// <returns>Operation Success / Failure</returns>
        public bool cJTAG_EnterTestMode()
        {
            clearCmdData();
            au8CmdData[0] = 0x01;
            return Write(eEVKCapabilities.FUNC_IPOS_cJTAG, 0x00, 0x00, au8CmdData);
        }
        /// <summary>
        /// Function to put device to user mode
        /// </summary>
        /// <returns>Operation Success / Failure</returns>
        public bool cJTAG_ExitTestMode()
        {
            clearCmdData();
            au8CmdData[0] = 0x00;
            return Write(eEVKCapabilities.FUNC_IPOS_cJTAG, 0x00, 0x00, au8CmdData);
        }
        /// <summary>
        /// Function to check device state
        /// </summary>
        /// <returns>Result of function: true -> Device is in programming mode // false -> device is in user mode </returns>
        public bool cJTAG_CheckTestMode()
        {
            clearCmdData();
            var Response = Read(eEVKCapabilities.FUNC_IPOS_cJTAG, 0x00, 0x00, au8CmdData);
            if (Response != null)
                if (Response.Length >= inDataLength)
                    if (Response[0] == 0x01)
                        return true;
                    else
                        return false;
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// Write data to device for NVM operations , 16 bit verify - write only works in test mode
        /// </summary>
        /// <param name="nvm">NVM or configuration area</param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <param name="data">data bits to write at given address</param>
        /// <returns>Success or failure of operation</returns>
        public bool cJTAG_Write(bool nvm, byte address, ushort data)
        {
            byte Func = 0x00;

            clearCmdData();

            au8CmdData[0] = address;
            // Data goes out high byte first in command bytes 1 and 2. The address is in byte 0.
            au8CmdData[1] = (byte)((data & 0xFF00) >> 8); //high byte data 
            au8CmdData[2] = (byte)((data & 0xFF)); //low byte data

            // Sub-command 1 targets NVM and 2 targets the configuration area. cJTAG_Read uses the
            // same pair.
            if (nvm) //Task 1: Write to NVM_IF
                Func = 0x01;
            else //Task 2: EscapeWrite
                Func = 0x02;

            return Write(eEVKCapabilities.FUNC_IPOS_cJTAG, Func, 0x00, au8CmdData);
        }


        /// <summary>
        /// Read data to device for NVM operations , 16 bit verify - write only works in test mode
        /// </summary>
        /// <param name="nvm">NVM or configuration area</param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <returns>Data that has been read out of NVM</returns>
        public ushort cJTAG_Read(bool nvm, byte address)
        {
            int status = 0;
            return cJTAG_Read(nvm, address, out status);
        }
        /// <summary>
        ///  Read data to device for NVM operations , 16 bit verify - write only works in test mode
        /// <para>TESTSTATUS == 1: Configuration AREA - CONFIG MODE is ON</para>
        /// <para>TESTSTATUS == 0: Normal Operation /  USER MODE </para>
        /// </summary>
        /// <param name="nvm">NVM or configuration area</param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <param name="status">TestStatus Configuration AREA - CONFIG MODE is ON (bit0 of GetBISTResults)</param> 
        /// <returns>Data that has been read out of NVM</returns>
        public ushort cJTAG_Read(bool nvm, byte address, out int status)
        {
            status = 0;
            ushort data = 0;
            byte Func = 0x00;

            clearCmdData();

            au8CmdData[0] = address;

            //30.09.2020 Updated cJTAggJTAg_Read function to access Configuration Area
            if (nvm) //Task 1: Write to NVM_IF 
                Func = 0x01; //NVM_AREA cJTAG_Read 
            else //Task 2: EscapeWrite   
                Func = 0x02; //CONFIG_AREA cJTAG_Read 

            var recData = Read(eEVKCapabilities.FUNC_IPOS_cJTAG, Func, 0x00, au8CmdData);

            if (recData != null)
            {
                // The reply's first two bytes are one big-endian word.
                data = (ushort)((recData[0] << 8) | (recData[1])); //low byte data
            }
            else
            {
                // On failure the data is 0xFFFF, which is also a possible stored word. Check
                // status for -1 to tell them apart. Status is never set to anything other than 0
                // or -1 here.
                status = -1;
                data = 0xFFFF;
            }
            return data;
        }

        #endregion

        #region cJTAG16 Functions

        /// <summary>
        /// 16 bit verify - write only works in test mode, write to 16 bit verify failed
        /// </summary>
        /// <param name="nvm">NVM or configuration area</param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <param name="data">data bits to write at given address</param>
        /// <returns>Success or failure of operation </returns>
        public bool cJTAG_Write16(bool nvm, byte address, ushort data)
        {
            byte Func = 0x00;

            clearCmdData();

            au8CmdData[0] = address;
            au8CmdData[1] = (byte)((data & 0xFF00) >> 8); //high byte data 
            au8CmdData[2] = (byte)((data & 0xFF)); //low byte data

            //30.09.2020 Updated cJTAggJTAg_Read function to access Configuration Area
            if (nvm) //Task 1: Write to 16 bit verify area
                Func = 0x04; //NVM_AREA cJTAG16_Read 
            else //Task 2: Escape16Write
                Func = 0x03; //CONFIG_AREA cJTAG16_Read   

            return Write(eEVKCapabilities.FUNC_IPOS_cJTAG, Func, 0x00, au8CmdData);
        }


        /// <summary>
        ///  Read data to device for NVM operations , 16 bit verify - write only works in test mode, 16 bit verify failed
        /// </summary>
        /// <param name="nvm">NVM or configuration area TRUE for NVM_AREA </param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <returns>Data that has been read out of NVM</returns>
        public ushort cJTAG_Read16(bool nvm, byte address)
        {
            int status = 0;
            return cJTAG_Read16(nvm, address, out status);
        }

        /// <summary>
        ///   Read data to device for NVM operations , 16 bit verify - write only works in test mode, 16 bit verify failed
        /// <para>STATUS == 1: Configuration AREA - CONFIG MODE is ON</para>
        /// <para>STATUS == 0: Normal Operation /  USER MODE </para>
        /// </summary>
        /// <param name="nvm">NVM or configuration area TRUE for NVM_AREA </param>
        /// <param name="address">Address 0-15 because no condition impactes</param>
        /// <param name="status">TestStatus Configuration AREA - CONFIG MODE is ON</param> 
        /// <returns>Data that has been read out of NVM</returns>
        public ushort cJTAG_Read16(bool nvm, byte address, out int status)
        {
            status = 0;
            ushort data = 0;
            byte Func = 0x00;

            clearCmdData();

            au8CmdData[0] = address;

            //30.09.2020 Updated cJTAggJTAg_Read function to access Configuration Area
            if (nvm) //Task 1: Write to 16 bit verify area
                Func = 0x04; //NVM_AREA cJTAG16_Read 
            else //Task 2: Escape16Write
                Func = 0x03; //CONFIG_AREA cJTAG16_Read 

            var recData = Read(eEVKCapabilities.FUNC_IPOS_cJTAG, Func, 0x00, au8CmdData);
            if (recData != null)
            {
                data = (ushort)((recData[0] << 8) | (recData[1])); //low byte data
            }
            else
            {
                // This follows the same failure convention as cJTAG_Read: status -1 and data
                // 0xFFFF.
                status = -1;
                data = 0xFFFF;
            }
            return data;
        }

        #endregion

        #region I2C Functions
        /// <summary>
        /// Function to Initialize I2C.
        /// </summary>
        /// <param name="speed">I2C Speed: 100/400/1000 kHz</param>
        /// <param name="AnanlogMode">true (1) I2C input filter - ANALOG, false (0) I2C input filter - DIGITAL</param>
        /// <param name="i2cAddress">Maximum 7-bit I2C address without R/W Bit -Maximum 0x55</param>
        /// <returns>Open i2c</returns>

        public bool I2C_Open(int speed, bool AnanlogMode, byte i2cAddress)
        {
            clearCmdData();
            // The speed is truncated to one byte, so the firmware must take a code here, not a kHz
            // value such as 400 or 1000.
            au8CmdData[0] = (byte)speed;
            au8CmdData[1] = (byte)(AnanlogMode ? 1 : 0);
            au8CmdData[2] = i2cAddress;

            return Write(eEVKCapabilities.FUNC_I2C, (byte)0, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to read I2C initialization status.
        /// </summary>
        /// <returns>0: I2C initialization error...</returns>
        public bool I2C_IsOpenOK() //Not be Used
        {
            bool returnValue = false;
            clearCmdData();
            au8CmdData[0] = 1;
            var res = Read(eEVKCapabilities.FUNC_I2C, 3, 0, au8CmdData);
            if (res != null)
            {
                // Only the first reply byte is tested. Any non-zero value counts as a successful
                // open.
                if (res[0] != 0)
                    returnValue = true; //I2C config OK;
                else
                    returnValue = false;//I2C config errornot see clear
            }
            else
                returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// Function to write I2C.
        /// </summary>
        /// <param name="address">Device I2C address: 7-bit I2C address without R/W Bit</param>
        /// <param name="data">Output Data Byte Array: Max 58 bytes</param>
        /// <returns>0: OK...</returns>
        public bool I2C_Write(byte address, byte[] data, bool noStop)
        {
            if (data.Length + 2 > outDataLenght - 5)
                return false;

            clearCmdData();
            // Command layout: byte 0 is the length, byte 1 is the no-stop flag, and the payload
            // starts at byte 2. The device address travels as the parameter byte.
            au8CmdData[0] = (byte)data.Length;
            au8CmdData[1] = (byte)(noStop ? 1 : 0);
            for (int i = 0; i < data.Length; ++i)
            {
                au8CmdData[i + 2] = data[i];
            }

            // This write waits for a reply. A status byte of 0 in the first position means the
            // device acknowledged it.
            var res = WriteRead(eEVKCapabilities.FUNC_I2C, 1, address, au8CmdData);
            if (res == null) return false;
            if (res.Length < 1) return false;

            return 0 == res[0];
        }

        /// <summary>
        /// Function to read I2C.
        /// </summary>
        /// <param name="slaveAddress">Device I2C address: 7-bit I2C address without R/W Bit</param>
        /// <param name="byteCount">Requested Byte Count: Max 63 bytes</param>
        /// <param name="repeatedStart">Repeated start bit during read: true -> Enable / false -> Disable</param>
        /// <param name="status">0: OK...</param>
        /// <returns>inData- Received Data Byte Array</returns>
        public byte[] I2C_Read(byte slaveAddress, byte byteCount, bool repeatedStart, out int status)
        {
            status = 0;
            // The returned array always has byteCount entries, even on failure. Callers must check
            // status, not the array length.
            byte[] inData = new byte[byteCount];

            // At most 63 bytes fit, since the 64-byte reply also carries a status byte after the
            // data.
            if (byteCount > 63)//Max Size of inData
            {
                status = -2;
                return inData;
            }

            clearCmdData();
            au8CmdData[0] = byteCount;
            au8CmdData[1] = (byte)(repeatedStart ? 1 : 0);
            var recData = Read(eEVKCapabilities.FUNC_I2C, (byte)1, slaveAddress, au8CmdData);
            if (recData != null)
                if (recData.Length >= (byteCount + 1))
                {
                    for (int idx = 0; idx < byteCount; idx++)
                    {
                        inData[idx] = recData[idx];
                    }
                    // The byte following the data is the bus status from the board. 0 means OK.
                    // Local failures use -1 (no or short reply) and -2 (count too large).
                    status = recData[byteCount];
                }
                else
                {
                    status = -1; return inData;
                }
            else
            {
                status = -1; return inData;
            }
            return inData;

        }

        public byte[] I2C_Read(byte slaveAddress, byte byteCount, bool repeatedStart)
        {
            int status = 0;
            return I2C_Read(slaveAddress, byteCount, repeatedStart, out status);
        }

        public class I2C_Result
        {
            public byte[] Data;
            public int Status;
        }

        public I2C_Result I2C_ReadWithStatus(byte slaveAddress, byte byteCount, bool repeatedStart)
        {
            var result = new I2C_Result();
            // The status is written straight into the result's field through the out parameter.
            result.Data = I2C_Read(slaveAddress, byteCount, repeatedStart, out result.Status);
            return result;
        }

        /// <summary>
        /// Function to close I2C.
        /// </summary>
        /// <returns>Operation Result</returns>
        public bool I2C_Close() //Not Be Used
        {
            clearCmdData();
            return Write(eEVKCapabilities.FUNC_I2C, (byte)2, (byte)0, au8CmdData);
        }

        #endregion I2C functions

        #region IP-SPI Functions
        /// <summary>
        /// Function to Initialize SPI
        /// </summary>
        /// <param name="speed">SCLK Frequency enum SPI_SPEED: SPI_SPEED_100K = 0, SPI_SPEED_400K = 1, SPI_SPEED_1M = 2</param>
        /// <param name="dataOrder">(u8_databits) 1: MSB 2. Bit LSB Frame, 0: LSB 1. Bit MSB Frame</param>
        /// <param name="clockPolarity">(u8_cpol) 0: IDLE CLOCK = LOW, 1: IDLE CLOCK = HIGH</param>
        /// <param name="clockPhase">(u8_pha) 0: Sample at LEADING Edge and Shift at TRAILING Edge, 1 : SHIFT at LEADING Edge and SAMPLE at TRAILING Edge</param>
        /// <returns>Open SPI</returns>
        public bool IPS_SPI_Open(int speed, byte dataOrder, byte clockPolarity, byte clockPhase)
        {
            clearCmdData();
            au8CmdData[0] = (byte)speed;
            au8CmdData[1] = dataOrder;
            au8CmdData[2] = clockPolarity;
            au8CmdData[3] = clockPhase;

            return Write(eEVKCapabilities.FUNC_IPS_SPI, (byte)0, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to Write SPI.
        /// </summary>
        /// <param name="u8Addr">Register Address the IP register addres which will be written to</param>
        /// <param name="byteCount">Requested Byte Count: Max 58 bytes</param>
        /// <param name="data">Output Data Byte Array</param>
        /// <returns>Write SPI</returns>
        public bool IPS_SPI_Write(byte u8Addr, Byte byteCount, byte[] data)
        {
            if (data.Length < byteCount)
                return false;

            // The payload starts at command byte 2, after the register address and the count.
            if (byteCount + 2 > outDataLenght - 5)
                return false;

            clearCmdData();

            au8CmdData[0] = u8Addr;
            au8CmdData[1] = byteCount;

            for (int i = 0; i < byteCount; ++i)
                au8CmdData[2 + i] = data[i];


            return Write(eEVKCapabilities.FUNC_IPS_SPI, (byte)0x01, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to read IP_SPI.
        /// </summary>
        /// <param name="u8Addr">Register Address</param>
        /// <param name="byteCount">Requested Byte Count</param>
        /// <returns>inData- Received Data Byte Array</returns>
        public byte[] IPS_SPI_Read(byte u8Addr, byte byteCount)
        {
            int status = 0;
            return IPS_SPI_Read(u8Addr, byteCount, out status);
        }

        /// <summary>
        /// Function to read IP_SPI.
        /// </summary>
        /// <param name="u8Addr">Register Address</param>
        /// <param name="byteCount">Requested Byte Count</param>
        /// <param name="status">0: OK...</param>
        /// <returns>inData- Received Data Byte Array</returns>
        public byte[] IPS_SPI_Read(byte u8Addr, byte byteCount, out int status)
        {
            byte[] inData = new byte[byteCount];
            status = 0;
            // Counts up to 64 are accepted here. Status -2 covers both a count above 64 and a
            // short reply, and -1 covers no reply.
            if (byteCount > inDataLength)//Max Size of inData
            {
                status = -2;
                return inData;
            }
            clearCmdData();
            au8CmdData[0] = u8Addr;
            au8CmdData[1] = byteCount;

            var recData = Read(eEVKCapabilities.FUNC_IPS_SPI, 0x01, 0, au8CmdData);

            if (recData == null)
            {
                status = -1;
                return inData;
            }

            if (recData.Length >= byteCount)
            {
                for (int idx = 0; idx < byteCount; idx++)
                    inData[idx] = recData[idx];
            }
            else
            {
                status = -2;
                return inData;
            }

            return inData;
        }

        /// <summary>
        /// Function to close IP_SPI.
        /// </summary>
        /// <returns>Operation Result</returns>
        public bool IPS_SPI_Close() //Not be Used
        {
            // au8CmdData is not cleared first, so this sends whatever the last command left in it.
            return Write(eEVKCapabilities.FUNC_IPS_SPI, (byte)2, (byte)0, au8CmdData);
        }

        #endregion IP_SPI functions

        #region SPI Functions
        //
        // I depreciate these functions, we don't plan to use it as of today

        /// <summary>
        /// Function to Initialize SPI
        /// </summary>
        /// <param name="speed">SCLK Frequency enum SPI_SPEED: SPI_SPEED_100K = 0, SPI_SPEED_400K = 1, SPI_SPEED_1M = 2</param>
        /// <param name="dataOrder">(u8_databits) 1: MSB 2. Bit LSB Frame, 0: LSB 1. Bit MSB Frame</param>
        /// <param name="clockPolarity">(u8_cpol) 0: IDLE CLOCK = LOW, 1: IDLE CLOCK = HIGH</param>
        /// <param name="clockPhase">(u8_pha) 0: Sample at LEADING Edge and Shift at TRAILING Edge, 1 : SHIFT at LEADING Edge and SAMPLE at TRAILING Edge</param>
        /// <returns>Open SPI</returns>
        public bool SPI_Open(int speed, byte dataOrder, byte clockPolarity, byte clockPhase)
        {
            clearCmdData();
            au8CmdData[0] = (byte)speed;
            au8CmdData[1] = dataOrder;
            au8CmdData[2] = clockPolarity;
            au8CmdData[3] = clockPhase;

            return Write(eEVKCapabilities.FUNC_SPI, (byte)0, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to Write SPI.
        /// </summary>
        /// <param name="byteCount">Requested Byte Count: Max 59 bytes</param>
        /// <param name="data">Output Data Byte Array</param>
        /// <returns>Write SPI</returns>
        public bool SPI_Write(byte byteCount, byte[] data)
        {
            if (data.Length < byteCount)
                return false;

            if (byteCount + 1 > outDataLenght - 5)
                return false;

            clearCmdData();


            au8CmdData[0] = byteCount;

            for (int i = 1; i < byteCount; ++i)
                au8CmdData[i + 1] = data[i];

            return Write(eEVKCapabilities.FUNC_I2C, (byte)1, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to read SPI.
        /// </summary>
        /// <param name="byteCount">Requested Byte Count</param>
        /// <returns>inData- Received Data Byte Array</returns>
        public byte[] SPI_Read(byte byteCount)
        {
            byte[] inData = new byte[byteCount];

            // An over-long request returns a zero-filled array with no error indication.
            if (byteCount > inDataLength)//Max Size of inData
                return inData;

            clearCmdData();

            au8CmdData[0] = byteCount;

            var recData = Read(eEVKCapabilities.FUNC_I2C, (byte)1, (byte)0, au8CmdData);

            // A null reply throws here.
            if (recData.Length >= byteCount)
                for (int idx = 0; idx < byteCount; idx++)
                    inData[idx] = recData[idx];

            return inData;
        }

        /// <summary>
        /// Function to close SPI.
        /// </summary>
        /// <returns>Operation Result</returns>
        public bool SPI_Close() //Not be Used
        {
            return true;
        }

        #endregion SPI functions

        #region CONFIG_PORT (CHANNEL_SELECTOR)

        /// <summary>
        /// Function to select channel and select channel interface.
        /// </summary>
        /// <param name="channel">Channel Numbers: None-CH1-CH2-SPI-...</param>
        /// <param name="interfaceSelector">INTERFACE SELECTOR: UART0(STR)-UART1(SYN)-I2C(NO CHANNEL INTERFACE)-SPI-...</param>
        public bool SelectChannelInterface(Channels channel, byte interfaceSelector)
        {
            clearCmdData();
            au8CmdData[0] = (byte)channel;
            au8CmdData[1] = interfaceSelector;
            return Write(eEVKCapabilities.FUNC_CHANNEL_SEL, (byte)0, (byte)0, au8CmdData);
        }

        /// <summary>
        /// Function to read selected channel.
        /// </summary>
        /// <returns>Selected Channel Number: None-CH1-CH2-SPI-...</returns>
        public byte GetChannel()
        {
            clearCmdData();
            var recData = Read(eEVKCapabilities.FUNC_CHANNEL_SEL, (byte)0, (byte)0, au8CmdData);
            // Channel and interface come from the same reply, in bytes 0 and 1.
            if (recData == null) return (byte)0xFF;
            // Anything shorter than a full reply, or no reply, gives 0xFF.
            if (recData.Length < inDataLength) return (byte)0xFF;
            return recData[0];
        }

        /// <summary>
        /// Function to read selected channel interface.
        /// </summary>
        /// <returns>Selected Interface Number: UART0(STR)-UART1(SYN)-I2C(NO CHANNEL INTERFACE)-SPI-...</returns>
        public byte GetInterface()
        {
            clearCmdData();
            var recData = Read(eEVKCapabilities.FUNC_CHANNEL_SEL, (byte)0, (byte)0, au8CmdData);
            if (recData == null) return (byte)0xFF;
            if (recData.Length < inDataLength) return (byte)0xFF;
            return recData[1];
        }
        #endregion CONFIG_PORT functions

        #region POWER Functions
        /// <summary>
        /// Function to set power on/off.
        /// </summary>
        /// <param name="eCH">Channel Numbers: None-CH1-CH2-SPI-...</param>
        /// <param name="onoff">Power States: OFF-ON</param>
        /// <returns></returns>
        public bool PowerChannel(Channels eCH, ePOWER_STATES onoff, bool powerIC = true)
        {
            // Bit 7 of the state byte is set when powerIC is false. For example, state 1 with
            // powerIC false is sent as 0x81.
            byte icOffFlag = (powerIC) ? (byte)0x00 : (byte)0x80;
            clearCmdData();
            au8CmdData[0] = (byte)eCH;
            au8CmdData[1] = (byte)((byte)onoff + icOffFlag);
            return Write(eEVKCapabilities.FUNC_POWER, (byte)0, (byte)0, au8CmdData);
        }



        #endregion POWERR functions

        #region RESET Functions
        /// <summary>
        /// Function to put the device to reset state.
        /// </summary>
        /// <returns>Operation Result</returns>
        public bool ZSSC323X_Reset()
        {
            clearCmdData();
            // The reset is sent as a fixed pair: sub-command 0xA5 and data byte 0x5A.
            au8CmdData[0] = 0x5A;
            return Write(eEVKCapabilities.FUNC_RST, (byte)0xA5, (byte)0, au8CmdData);
        }
        #endregion RESET Function

        #region USB Connection Functions

        /// <summary>
        /// Function to find Evaluation Kit connected to PC .
        /// </summary>
        public string[] DiscoverDevices(int boardtype)
        {
            int VID = 0;
            int PID = 0;

            // An unmatched boardtype leaves VID and PID at 0 for the device query.
            if (boardtype == (int)BoardType.EVK_BOARD_TYPE1)
            {
                VID = EVK_VID;
                PID = EVK_PID;
            }
            else if (boardtype == (int)BoardType.EVK_BOARD_TYPE2)
            {
                VID = EVK_VID_2;
                PID = EVK_PID_2;
            }
            else if (boardtype == (int)BoardType.EVK_BOARD_BOOTLOADER)
            {
                VID = EVK_VID;
                PID = EVK_PID_bootloader;
            }
            else if (boardtype == (int)BoardType.EVK_BOARD_TYPE2_TEST_FW)
            {
                VID = EVK_VID_2;
                PID = EVK_PID_2_TEST_FW;
            }


            var deviceList = DeviceList.Local.GetHidDevices(VID, PID);
            // HidSharp enumerates lazily, so Count and each ElementAt re-walk the sequence. The
            // result lists device paths in enumeration order.
            string[] Linklist = new string[deviceList.Count()];
            for (int i = 0; i < Linklist.Count(); i++)
            {
                Linklist[i] = deviceList.ElementAt(i).DevicePath;
            }

            return Linklist;
        }
        public string[] DiscoverBIST_Devices(int boardtype)
        {
            int VID = EVK_VID;
            int PID = EVK_PID;

            // For this board type the BIST product ID is used under the type-1 vendor ID. Any
            // other type except the bootloader one falls back to the type-1 IDs.
            if (boardtype == (int)BoardType.EVK_BOARD_TYPE2)
            {
                VID = EVK_VID;
                PID = EVK_BIST_PID;
            }

            //added in 3.3.0
            if (boardtype == (int)BoardType.EVK_BOARD_BOOTLOADER)
            {
                VID = EVK_VID_2;
                PID = EVK_PID_2_TEST_FW;
            }
            var deviceList = DeviceList.Local.GetHidDevices(VID, PID);
            string[] Linklist = new string[deviceList.Count()];
            for (int i = 0; i < Linklist.Count(); i++)
            {
                Linklist[i] = deviceList.ElementAt(i).DevicePath;
            }

            return Linklist;
        }

        /// <summary>
        /// Function to open connection to found Evaluation KIt .
        /// </summary>
        public bool BeginConnection(string devicePath = "")
        {
            if (devicePath != null && devicePath != "")
            {
                // The path is matched on a lower-case "vid_xxxx&pid_xxxx" substring. Contains is
                // case-sensitive, so a path with upper-case hex takes the final else and fails.
                if (devicePath.Contains("vid_0426&pid_1234"))
                {
                    // The device is looked up again by exact path under the matching IDs. The
                    // connection only counts as made if the capability read then succeeds.
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID, EVK_PID).FirstOrDefault(d => d.DevicePath == devicePath);
                    // If the capability read fails, currentDevice stays set, but all gated calls
                    // are still rejected by the empty capability array.
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else if (devicePath.Contains("vid_045b&pid_5678"))
                {
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID_2, EVK_PID_2).FirstOrDefault(d => d.DevicePath == devicePath);
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else if (devicePath.Contains("vid_045b&pid_5679"))
                {
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID_2, EVK_PID_2_TEST_FW).FirstOrDefault(d => d.DevicePath == devicePath);
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else if (devicePath.Contains("vid_0426&pid_1235"))
                {
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID, EVK_BIST_PID).FirstOrDefault(d => d.DevicePath == devicePath);
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else if (devicePath.Contains("vid_0426&pid_b71d"))
                {
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID, EVK_PID_bootloader).FirstOrDefault(d => d.DevicePath == devicePath);
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else if (devicePath.Contains("vid_045b&pid_c0de"))
                {
                    currentDevice = DeviceList.Local.GetHidDevices(EVK_VID_2, EVK_PID_2_bootloader).FirstOrDefault(d => d.DevicePath == devicePath);
                    if (currentDevice != null)
                        return GetCapabilities();
                }
                else
                    return false;

            }
            else
            {
                // With no path, the first device with CurrentVID/CurrentPID is tried, then the
                // first type-2 device.
                currentDevice = DeviceList.Local.GetHidDevices(CurrentVID, CurrentPID).FirstOrDefault();
                if (currentDevice != null)
                {
                    return GetCapabilities();
                }
                currentDevice = DeviceList.Local.GetHidDevices(EVK_VID_2, EVK_PID_2).FirstOrDefault();
                if (currentDevice != null)
                    return GetCapabilities();
            }
            return false;
        }
        /// <summary>
        /// Function to close connection to found Evaluation Kit .
        /// </summary>
        public bool EndConnection()
        {
            // Clearing capabilities makes every Read, Write and WriteRead fail, except the
            // capability query.
            currentDevice = null;
            ClearCapabilities();
            return true;
        }

        /// <summary>
        /// Function to get Capabilities Array of the Evaluation Kit .
        /// </summary>
        /// <returns>Capabilities array of Evaluation Kit </returns>
        public byte[] GetCapabilitiesArr()
        {
            /// Evaluation Kit capabilities array
            byte[] capabilitiesArr = new byte[au8CapabilitiesArr.Length];
            // A copy is returned, so callers cannot change the capability bytes that gate the
            // transfers.
            au8CapabilitiesArr.CopyTo(capabilitiesArr, 0);

            return capabilitiesArr;
        }

        /// <summary>
        /// Function to get information of Evaluation Kit .
        /// </summary>
        /// <returns>Informations that include "Name, Manufacturer, VID, PID and Release Number" combined on one list</returns>
        public string[] GetInfo(string devicePath = "")
        {
            HidSharp.HidDevice device = null;
            string[] deviceInfo = new string[6];
            if (devicePath != null && devicePath != "")
            {
                // GetInfo looks devices up with TempVID/TempPID from SetTempVidPid, not with the
                // connected IDs. Entries stay null if nothing matches.
                device = DeviceList.Local.GetHidDevices(TempVID, TempPID).FirstOrDefault(d => d.DevicePath == devicePath);
                if (device != null)
                {

                    deviceInfo[0] = device.GetProductName();
                    deviceInfo[1] = device.GetManufacturer();
                    deviceInfo[2] = device.VendorID.ToString("X4");
                    deviceInfo[3] = device.ProductID.ToString("X4");
                    // Entry 3 is the product ID in 4-digit hex, and entry 4 is the same ID in
                    // decimal.
                    deviceInfo[4] = device.ProductID.ToString();

                    try
                    {
                        deviceInfo[5] = device.GetSerialNumber();
                    }
                    catch
                    {
                        deviceInfo[5] = "";
                    }

                }
            }
            else
            {
                // This branch also replaces currentDevice, so calling it without a path changes
                // which board later transfers go to.
                currentDevice = DeviceList.Local.GetHidDevices(TempVID, TempPID).FirstOrDefault();
                if (currentDevice != null)
                {
                    deviceInfo[0] = currentDevice.GetProductName();
                    deviceInfo[1] = currentDevice.GetManufacturer();
                    deviceInfo[2] = currentDevice.VendorID.ToString("X4");
                    deviceInfo[3] = currentDevice.ProductID.ToString("X4");
                    deviceInfo[4] = currentDevice.ProductID.ToString();
                    deviceInfo[5] = currentDevice.GetSerialNumber();
                }
            }

            return deviceInfo;
        }

        public bool EnableBootloader()
        {
            clearCmdData();
            // The result of Write is ignored, so this always reports true.
            Write(eEVKCapabilities.FUNC_BOOTLOADER, 0x01, 0x00, au8CmdData);
            return true;
        }
        public string GetVersion()
        {
            clearCmdData();
            var recData = Read(eEVKCapabilities.FUNC_VERSION, 0, 0, au8CmdData);
            if (recData == null)
            {
                return "";
            }
            else
            {
                var resultString = new StringBuilder();

                for (var i = 0; i < recData.Length; ++i)
                {
                    // The version text ends at the first byte outside printable ASCII (32..126),
                    // which is usually the padding after the string.
                    if (recData[i] < 32 || recData[i] > 126)
                    {
                        break;
                    }
                    else
                    {
                        resultString.Append((char)recData[i]);
                    }
                }

                return resultString.ToString();
            }

        }
        #endregion

        #region ChangeSelection
        /// <summary>
        /// Function to set Temporary VID/PID before connection on Launcher
        /// </summary>
        public void SetTempVidPid(int boardType)
        {
            switch (boardType)
            {
                // An unknown board type keeps the previous temporary IDs.
                default:
                    break;
                case (int)BoardType.EVK_BOARD_TYPE1:
                    TempVID = EVK_VID;
                    TempPID = EVK_PID;
                    break;
                case (int)BoardType.EVK_BOARD_TYPE2:
                    TempVID = EVK_VID_2;
                    TempPID = EVK_PID_2;
                    break;
                case (int)BoardType.EVK_BOARD_TYPE2_TEST_FW:
                    TempVID = EVK_VID;
                    TempPID = EVK_PID_bootloader;
                    break;
            }
        }
        #endregion

        #region USB Communication Functions
        /// <summary>
        /// Calls to this method are removed at compile time unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void LogCommDbg(string data, byte[] extra)
        {
        }

        private bool ClearCapabilities()
        {
            // Zeroing all 64 bytes turns every capability off, which closes the gates in Read and
            // Write.
            for (int idx = 0; idx < inDataLength; idx++)
            {

                au8CapabilitiesArr[idx] = 0;
            }
            return true;
        }
        /// <summary>
        /// Function to take support lists of Evaluation Kit.
        /// </summary>
        private bool GetCapabilities()
        {
            clearCmdData();
            var retArr = Read(eEVKCapabilities.FUNC_CAPABILITY, (byte)0, (byte)0, au8CmdData);
            // Only a full 64-byte reply is stored. On failure the previous capability bytes stay
            // unchanged.
            if (retArr != null)
                if (retArr.Length == inDataLength)
                {
                    for (int idx = 0; idx < inDataLength; idx++)
                    {
                        au8CapabilitiesArr[idx] = retArr[idx];
                    }
                    return true;
                }
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// Function to read values from Evaluation Kit.
        /// </summary>
        /// <param name="u8Parameter">Parameter</param>
        /// <param name="u8SubCMD">SubCommand</param>
        /// <param name="eEVKCapability">Capability</param>
        /// <returns>Data</returns>

        private byte[] Read(eEVKCapabilities eEVKCapability, byte u8SubCMD, byte u8Parameter, byte[] u8Data)
        {
            byte[] inData = new byte[inDataLength];

            // The capability query bypasses the check so that it can run while au8CapabilitiesArr
            // is still all zero, right after connecting. Every other function is read only when
            // both bits of 0xC0 are set in its capability byte. Otherwise the call returns null
            // without touching the USB device.
            if (eEVKCapabilities.FUNC_CAPABILITY == eEVKCapability || (au8CapabilitiesArr[(byte)eEVKCapability] & 0xC0) == 0xC0) 
            {
                try
                {
                    // Report layout: byte 0 is the HID report ID 0x00, byte 1 is read/write, byte
                    // 2 is the function, byte 3 is the sub-command, byte 4 is the parameter, and
                    // bytes 5..64 carry data.
                    au8OutData[0] = 0x00;
                    au8OutData[1] = EVK_READ_CMD;
                    au8OutData[2] = (byte)eEVKCapability;
                    au8OutData[3] = u8SubCMD;
                    au8OutData[4] = u8Parameter;

                    // Only u8Data.Length - 5 bytes are copied, stopping at report byte
                    // u8Data.Length - 1. Report bytes beyond that keep whatever the last Read,
                    // Write or WriteRead left in au8OutData.
                    for (int i = 5; i < u8Data.Length; i++)
                    {
                        au8OutData[i] = u8Data[i - 5];
                    }


                    if (currentDevice != null)
                    {
                        // The device object is locked so that the write and the following read of
                        // one request cannot interleave with another thread's request on the same
                        // board.
                        lock (currentDevice)
                        {


                            // The stream is opened and disposed around every single transfer.
                            // TryOpen failing yields null, not an exception.
                            if (currentDevice.TryOpen(out var evkChannel))
                            {
                                //15.03.2020 Added for longer timeout seconds.
                                // The firmware needs time to process flash program action
                                evkChannel.ReadTimeout = 200;
                                // Both directions time out after 200 ms. A timeout throws inside
                                // the inner try and ends as a null result.
                                evkChannel.WriteTimeout = 200;


                                using (evkChannel)
                                {
                                    try
                                    {
                                        evkChannel.Write(au8OutData);

                                        // The reply is read right after the request on the same
                                        // open stream, so a reply still pending from an earlier
                                        // request would be taken as this one's.
                                        byte[] rawdata = evkChannel.Read();

                                        // The reply counts only if it is the full 65-byte report.
                                        // The leading report ID byte is dropped, so callers always
                                        // get exactly inDataLength (64) bytes or null.
                                        if (rawdata.Length == outDataLenght)
                                        {
                                            for (int i = 1; i < outDataLenght; i++)
                                            {
                                                inData[i - 1] = rawdata[i];
                                            }
                                        }
                                        else
                                        {
                                            inData = null;
                                        }
                                    }
                                    catch (Exception ex1) { Console.WriteLine(ex1.ToString()); inData = null; }
                                }
                            }
                            else
                            {
                                inData = null;
                            }
                        }
                    }
                    else
                    {
                        inData = null;
                    }

                }
                catch (Exception ex2) { Console.WriteLine(ex2.ToString()); inData = null; }
            }
            else
            {
                inData = null;
            }

            return inData;

        }


        /// <summary>
        /// Function to write Evaluation Kit.
        /// </summary>
        /// <param name="eEVKCapability">Capability</param>
        /// <param name="u8SubCMD">Sub command code</param>
        /// <param name="u8Parameter">Parameter</param>
        /// <param name="u8Data">Command data</param>
        /// <returns>Success/Failure</returns>
        private bool Write(eEVKCapabilities eEVKCapability, byte u8SubCMD, byte u8Parameter, byte[] u8Data)
        {
            bool returnValue = false;

            // A write goes out only when both bits of 0xA0 are set in the function's capability
            // byte. There is no bypass here, so after EndConnection or before GetCapabilities
            // every Write returns false.
            if ((au8CapabilitiesArr[(byte)eEVKCapability] & 0xA0) == 0xA0)
            {
                try
                {
                    au8OutData[0] = 0x00;
                    au8OutData[1] = EVK_WRITE_CMD;
                    au8OutData[2] = (byte)eEVKCapability;
                    au8OutData[3] = u8SubCMD;
                    au8OutData[4] = u8Parameter;

                    // This copies exactly 60 bytes, u8Data[0..59], into report bytes 5..64. u8Data
                    // must therefore hold at least 60 entries. au8CmdData (61) and a copy of
                    // au8OutData (65) both do.
                    for (int i = 5; i != au8OutData.Length; i++)
                    {
                        au8OutData[i] = u8Data[i - 5];
                    }


                    if (currentDevice != null)
                    {
                        lock (currentDevice)
                        {
                            if (currentDevice.TryOpen(out var evkChannel))
                            {
                                // Only the write timeout is set, since Write sends one report and
                                // never waits for a reply.
                                evkChannel.WriteTimeout = 200;

                                using (evkChannel)
                                {
                                    try
                                    {
                                        evkChannel.Write(au8OutData);
                                        // True means the report was handed to the stream. No
                                        // acknowledgement from the board is read.
                                        returnValue = true;
                                    }
                                    catch (Exception ex1) { Console.WriteLine(ex1.ToString()); return false; }
                                }
                            }
                        }


                    }
                    else
                    {
                        returnValue = false;
                    }

                }
                catch (Exception ex2) { Console.WriteLine(ex2.ToString()); returnValue = false; }
            }

            return returnValue;
        }

        private byte[] WriteRead(eEVKCapabilities eEVKCapability, byte u8SubCMD, byte u8Parameter, byte[] u8Data)
        {
            byte[] inData = new byte[inDataLength];

            // This gate uses the read bits 0xC0, not the write bits, because the call expects a
            // reply. A function that is write-only in the capability byte is rejected here.
            if (eEVKCapabilities.FUNC_CAPABILITY == eEVKCapability || (au8CapabilitiesArr[(byte)eEVKCapability] & 0xC0) == 0xC0)
            {
                try
                {
                    au8OutData[0] = 0x00;
                    au8OutData[1] = EVK_WRITE_CMD;
                    au8OutData[2] = (byte)eEVKCapability;
                    au8OutData[3] = u8SubCMD;
                    au8OutData[4] = u8Parameter;

                    for (int i = 5; i < au8OutData.Length && i - 5 < u8Data.Length; i++)
                    {
                        au8OutData[i] = u8Data[i - 5];
                    }


                    if (currentDevice != null)
                    {
                        lock (currentDevice)
                        {

                            if (currentDevice.TryOpen(out var evkChannel))
                            {
                                //15.03.2020 Added for longer timeout seconds.
                                // The firmware needs time to process flash program action
                                evkChannel.ReadTimeout = 200;
                                evkChannel.WriteTimeout = 200;

                                using (evkChannel)
                                {
                                    try
                                    {
                                        evkChannel.Write(au8OutData);

                                        byte[] rawdata = evkChannel.Read();

                                        // This follows the same rule as Read: accept only a full
                                        // 65-byte report, strip the report ID, and return 64
                                        // bytes.
                                        if (rawdata.Length == outDataLenght)
                                        {
                                            for (int i = 1; i < outDataLenght; i++)
                                            {
                                                inData[i - 1] = rawdata[i];
                                            }

                                        }
                                        else
                                        {
                                            inData = null;
                                        }
                                    }
                                    catch (Exception ex1) { Console.WriteLine(ex1.ToString()); inData = null; }
                                }
                            }
                            else
                            {
                                inData = null;
                            }

                        }

                    }
                    else
                    {
                        inData = null;
                    }

                }
                catch (Exception ex2) { Console.WriteLine(ex2.ToString()); inData = null; }
            }
            else
            {
                inData = null;
            }

            return inData;

        }
        private void clearCmdData()
        {

            // All 61 bytes are zeroed so that no parameters from an earlier command are sent with
            // the next one.
            for (int i = 0; i < cmdDataLength; i++)
                au8CmdData[i] = 0;
        }
        #endregion
    }
}
