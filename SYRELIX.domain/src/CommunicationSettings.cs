/*
 * Holds I2C and SPI bus parameters plus selected device, supply and communication indices as plain
 * mutable properties with no validation, so callers set and read each value directly.
 */
namespace SYRELIX.domain
{
    public class CommunicationSettings
    {
        public int I2CSpeed { get; set; }
        public byte I2CAddress { get; set; }
        public byte I2CAddress2 { get; set; }
        public bool IsADDRpinStateHigh { get; set; }
        public int SPISpeed { get; set; }
        public byte SPIDataOrder { get; set; }
        public byte SPIClockPhase { get; set; }
        public byte SPIClockPolarity { get; set; }
        public bool IntegrityCheck { get; set; }
        public bool IsSDA_SCL { get; set; }
        public bool IsCOSP_SINP { get; set; }
        public int SelectedDevice { get; set; }
        public int SelectedVdd { get; set; }
        public int SelectedComm { get; set; }

        /// <summary>
        /// Every property starts at its type default, zero or false, until a caller assigns it.
        /// </summary>
        public CommunicationSettings(){}
    }
}
