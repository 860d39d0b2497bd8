// Stand-in for prepartx.exe, the outside program that the calibration wizard's TX current stage runs
// in its prediction mode (WizardTXCurrentSetupViewPresenter.DoPredictionTXCalibration). The stage
// starts it through cmd.exe in %APPDATA%\Elmerex\IPS2550\PreParTX as
//   prepartx.exe -p model_tx_v1.sav L R Fexc dVI
// with the TX coil's inductance L in H (the stage's uH with "e-6"), its resistance R in ohm, the
// excitation frequency Fexc in Hz (MHz with "e6") and the driver's slope dVI = dVTX / dITX in ohm, and
// then reads the bias current in uA from output.json in that folder. This stand-in reads no model; it
// takes the bias current that gives a TX amplitude of 0.3 V across the coil's parallel resistance at
// Fexc less the driver's slope:
//   IBIAS = 0.3 V / (Rp - dVI) * 1e6 uA,  Rp = (2 pi Fexc L)^2 / R
// (L 1.6e-6, R 2, Fexc 3.5e6, dVI 350 give Rp 619 ohm and IBIAS 1115.2 uA). Where Rp <= dVI the
// relation has no positive solution and IBIAS is JSON null. It writes {"IBIAS":{"0":value}} to
// output.json in its working folder, nothing after the closing braces, as the stage takes the text
// after "IBIAS":{"0": with braces and quotes trimmed. Decimal commas in the arguments are read as points.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PrePartX
{
    internal static class Program
    {
        /// <summary>TX amplitude in V the bias current is chosen for.</summary>
        private const double TxAmplitude = 0.3;

        private static int Main(string[] args)
        {
            double[] values;
            if (args.Length != 6 || args[0] != "-p" || !TryParse(args.Skip(2), out values))
            {
                Console.Error.WriteLine("usage: prepartx -p MODEL L[H] R[ohm] Fexc[Hz] dVI[ohm]");
                return 2;
            }
            double l = values[0], r = values[1], fexc = values[2], dvi = values[3];
            double rp = Math.Pow(2 * Math.PI * fexc * l, 2) / r;
            string ibias = rp > dvi && r > 0
                ? Math.Round(TxAmplitude / (rp - dvi) * 1e6, 3).ToString("R", CultureInfo.InvariantCulture)
                : "null";
            File.WriteAllText("output.json", "{\"IBIAS\":{\"0\":" + ibias + "}}");
            Console.WriteLine("IBIAS " + ibias);
            return 0;
        }

        private static bool TryParse(IEnumerable<string> texts, out double[] values)
        {
            values = texts.Select(t => double.TryParse(t.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN).ToArray();
            return values.All(v => !double.IsNaN(v) && !double.IsInfinity(v));
        }
    }
}
