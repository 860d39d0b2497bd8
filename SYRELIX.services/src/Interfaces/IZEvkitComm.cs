using System;
using System.Threading;
using SYRELIX.domain;
using EVKComLIB;

namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Low-level board link that the communication service builds on.
    /// </summary>
    public interface IZEvkitComm
    {
        bool Connect();
        /// <summary>
        /// Module, interface and supply voltage are passed as integer selectors; analogI2c and
        /// is4wire set the bus variant.
        /// </summary>
        bool Initialize(int moduleSelect, int selInterface, int selVdd, bool powerBothChannels = false, bool analogI2c = false, bool is4wire = false);
        /// <summary>
        /// Initializes the selected module again over the interface with the given code (0 cJTAG,
        /// 1 I2C, 2 SPI), keeping the supply voltage and bus options.
        /// </summary>
        bool Initialize(int selInterface);
        bool CloseInterfaces();
        bool Disconnect();
        bool ResetIC(int moduleSelect);
        bool SelectModule(int module, bool adcOnly = false);
        bool PowerControl(Channels channel, byte status, bool powerIC = true);
        bool GetPowerBothDevices();
        int GetSelectedModule();
        int GetSelectedVdd();
        int GetSelectedInterface { get; }
        int SelectedInterface { get; }
        /// <summary>
        /// These mutexes serialise board access across threads, so callers must hold them around
        /// multi-step transfers.
        /// </summary>
        Mutex Pool { get; }
        Mutex ThreadQ { get; }
        /// <summary>
        /// mem picks the memory space and address the word within it; reads report failure through
        /// status.
        /// </summary>
        bool WriteRegister(UInt32 mem, UInt32 address, UInt32 data);
        UInt32 ReadRegister(UInt32 mem, UInt32 address, out int status);
        /// <summary>
        /// Register access by a hex command address: the memory type is the one of the chip
        /// description whose read (or write) offset the address carries, and the register is the
        /// address less that offset. type is "uint", "int" or "string" (4 hex digits, or "Error"
        /// on a failed read); success reports whether every read worked.
        /// </summary>
        object ReadRegister(string hexAddress, string type);
        object ReadRegister(string hexAddress, string type, out bool success);
        object[] ReadRegisters(string hexAddress, string type, int count, out bool success);
        bool WriteRegister(string hexAddress, string hexValue);
        /// <summary>
        /// Sends a text command to the chip; true when the chip answered with ACK.
        /// </summary>
        bool SendCommand(string command);
        /// <summary>
        /// Leaves the chip's command (test) mode.
        /// </summary>
        void ExitCommandMode();
        bool StartADC(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false);
        bool StopADC();
        bool StartADC_Record();
        bool TriggerADC(ADC_SAMPLERATES samplerate, UInt32 samples, ADC_TRIGGER_MODES triggerMode);
        int[] ReadADC();
        Int16[] ReadADC_SIN(int samples = 10000);
        Int16[] ReadADC_COS(int samples = 10000);
        UInt16[,] ReadADC_ALL(UInt32 samples = 10000);
        UInt32 GetSampleIndex();
        /// <summary>
        /// DIFF_ members drive the differential ADC path and mirror the single-ended ones.
        /// </summary>
        bool DIFF_StartADC(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false);
        bool DIFF_StopADC();
        bool DIFF_StartADC_Record();
        bool DIFF_TriggerADC(ADC_SAMPLERATES samplerate, UInt32 samples, ADC_TRIGGER_MODES triggerMode);
        int[] DIFF_ReadADC();
        Int16[] DIFF_ReadADC_SIN(int samples = 10000);
        Int16[] DIFF_ReadADC_COS(int samples = 10000);
        UInt16[,] DIFF_ReadADC_ALL(UInt32 samples = 10000);
        UInt32 DIFF_GetSampleIndex();
        bool QuadDecoder_Open(byte PulsesPerRotation);
        bool QuadDecoder_Close();

        Int16 QuadDecoder_GetCount();
        Int32 QuadDecoder_GetAngle();

        /// <summary>
        /// Report the bus options chosen at Initialize.
        /// </summary>
        bool GetIsAnalogI2c();
        bool GetIs4Wire();
    }
}
