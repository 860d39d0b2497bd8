/*
 * Contract for working with an evaluation board device. It covers choosing and connecting a
 * device, updating firmware with a progress value, and powering channels. It also gives direct
 * access over cJTAG, I2C, SPI, single text commands, SENT frames, two ADC groups and a quadrature
 * decoder. Each bus group has open and close calls around its reads and writes. Read calls that
 * return data report their outcome through an out status.
 */
using System;
using System.Collections.Generic;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.domain;
using EVKComLIB;

namespace SYRELIX.services.Interfaces {
    public interface ICommunicationService {
        Device SelectedDevice { get; set; }
        Device ConnectedDevice { get; }

        bool IsConnected { get; set; }

        bool FirmwareUpdateInProgress { get; set; }
        bool FirmwareUpdateEnabled { get; set; }
        bool CalibrationWizardIsOpen { get; set; }
        bool ReadyToClose { get; set; }
        bool BootloaderIsBusy { get; set; }
        uint ProductRevision { get; set; }

        bool IsAnyDeviceSelected();
        IEnumerable<Device> GetActiveDevices();
        bool Connect();
        bool Disconnect();
        bool IdentifyDevice(Device device, bool triggerUpdateEvent = false);

        string GetDefaultFWPath();
        void ForgetDevices();

        int UpdateFirmware(string filepath, string devicePath = "");

        double GetFirmwareUpdateProgress();
        bool PowerChannel(Channels eCH, ePOWER_STATES onoff, bool powerIC = true);

        bool cJTAG_EnterTestMode();
        bool cJTAG_ExitTestMode();
        bool cJTAG_CheckTestMode();
        /// <summary>
        /// The nvm flag selects the memory, and a 16-bit word comes back from an 8-bit address.
        /// </summary>
        UInt16 cJTAG_Read(bool nvm, byte address, out int status);
        bool cJTAG_Write(bool nvm, byte address, UInt16 data);
        bool EnableBootloader();
        bool SelectChannelInterface(Channels channel, byte interfaceSelector);

        bool I2C_Open(int speed, bool isAnalog, byte i2cAddress);
        bool I2C_IsOpenOK();
        bool I2C_Write(byte address, byte[] data, bool noStop);
        /// <summary>
        /// byteCount is a byte, so one call reads at most 255 bytes.
        /// </summary>
        byte[] I2C_Read(byte address, byte byteCount, out int status);
        bool I2C_Close();

        /// <summary>
        /// The console's command path: ExecuteSingleCommand sends the command and returns "OK"
        /// when the chip took it (otherwise the error text); GetResponseOfSingleCommand then reads
        /// the chip's answer, which starts with ACK (0x06) or NAK (0x15).
        /// </summary>
        string ExecuteSingleCommand(string command);
        string GetResponseOfSingleCommand(bool repeatedStart);

        /// <summary>
        /// Up to count received SENT frames.
        /// </summary>
        List<SentBlock> GetSentData(int count);

        bool IPS_SPI_Open(int speed, byte dataOrder, byte clockPolarity, byte clockPhase);
        /// <summary>
        /// byteCount is a byte here too, which limits one write to 255 bytes.
        /// </summary>
        bool IPS_SPI_Write(byte u8Addr, byte byteCount, byte[] data);
        byte[] IPS_SPI_Read(byte u8Addr, byte byteCount, out int status);
        bool IPS_SPI_Close();

        bool ADC_Open(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false);
        bool ADC_Close();
        bool ADC_Record_1sec();
        bool ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode);
        /// <summary>
        /// The SIN and COS reads default to 10000 samples.
        /// </summary>
        short[] ADC_Read_RecSIN(int samples = 10000);
        short[] ADC_Read_RecCOS(int samples = 10000);
        ushort[,] ADC_Read_ALL(uint samples = 10000);
        int[] ADC_Read();
        uint ADC_GetSampleIndex();

        /// <summary>
        /// The DIFF_ group repeats the ADC group member for member, with the same parameters and
        /// defaults.
        /// </summary>
        bool DIFF_ADC_Open(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false);
        bool DIFF_ADC_Close();
        bool DIFF_ADC_Record_1sec();
        bool DIFF_ADC_TriggerSet(ADC_SAMPLERATES samplerate, uint samples, ADC_TRIGGER_MODES triggerMode);
        short[] DIFF_ADC_Read_RecSIN(int samples = 10000);
        short[] DIFF_ADC_Read_RecCOS(int samples = 10000);
        ushort[,] DIFF_ADC_Read_ALL(uint samples = 10000);
        int[] DIFF_ADC_Read();
        uint DIFF_ADC_GetSampleIndex();

        /// <summary>
        /// PulsesPerRotation is a byte, so at most 255.
        /// </summary>
        bool QuadDecoder_Open(byte PulsesPerRotation);
        bool QuadDecoder_Close();
        short QuadDecoder_GetCount();
        int QuadDecoder_GetAngle();
    }
}
