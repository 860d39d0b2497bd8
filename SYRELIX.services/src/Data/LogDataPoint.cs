namespace SYRELIX.services.Data
{
    /// <summary>
    /// One sample of the output screen for up to two modules: the sine and cosine signals, their
    /// negative inputs, the position and the time of the sample.
    /// </summary>
    public class LogDataPoint
    {
        public double Sin1 { get; set; }
        public double Cos1 { get; set; }
        public double Sinn1 { get; set; }
        public double Cosn1 { get; set; }
        public double Pos1 { get; set; }
        public double Time1 { get; set; }

        public double Sin2 { get; set; }
        public double Cos2 { get; set; }
        public double Sinn2 { get; set; }
        public double Cosn2 { get; set; }
        public double Pos2 { get; set; }
        public double Time2 { get; set; }
    }
}
