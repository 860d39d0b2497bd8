using SYRELIX.domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYRELIX.domain
{
    // The domain object for devices providing all available device information.
    public class Device
    {
        /// <summary>
        /// Every string property starts as an empty string and every list as an empty list, so
        /// callers can read them without null checks on a freshly built device.
        /// </summary>
        public Device()
        {
            // Inits with default values
            SerialNumber = "";
            FirmwareVersion = "";
            HardwareVersion = "";
            Id = "";
            FriendlyId = "";
            Location = new List<string> {};
            Module = 0;
            Name = "";
            Description ="";
            Type = BoardType.Undefined;
            XmlDescription = "";
            IsConnected = false;
            Communication = new List<string>
            {
                
            };
            Reconnecting = false;
            IsDual = false;
        }
        // Copy Constructor
        public Device(Device device)
        {
            // Strings and value types are copied as they are; only the two lists below get new
            // instances.
            SerialNumber = device.SerialNumber;
            FirmwareVersion = device.FirmwareVersion;
            HardwareVersion = device.HardwareVersion;
            Id = device.Id;
            FriendlyId = device.FriendlyId;
            // A new list is built so that changing the copy's Location does not change the source
            // device, and the reverse. Throws if the source's Location is null.
            Location = new List<string>(device.Location);
            Module = device.Module;
            Name = device.Name;
            Description = device.Description;
            Type = device.Type;
            XmlDescription = device.XmlDescription;
            IsConnected = device.IsConnected;
            // Same reason as Location: the copy gets its own Communication list. Throws if the
            // source's list is null.
            Communication = new List<string>(device.Communication);
            Reconnecting = device.Reconnecting;
            IsDual = device.IsDual;
        }
        /// <summary>
        /// Device serial number
        /// </summary>
        public string SerialNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Hardware version of the board, read from its firmware version string
        /// </summary>
        public string HardwareVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Full id of the EV platform
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        /// <summary>
        /// Board tag printed on the platform
        /// </summary>
        public string FriendlyId
        {
            get;
            set;
        }
        /// <summary>
        /// Location of the EV platform in the USB framework
        /// </summary>
        public List<string> Location
        {
            get;
            set;
        }
        /// <summary>
        /// Module (0 or 1) is internal for Moxa USB extender
        /// </summary>
        public int Module
        {
            get;
            set;
        }
        /// <summary>
        /// Not used in the current version of EVKIT
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Description ov the platform chip if present
        /// </summary>
        public string Description
        {
            get;
            set;
        }
        /// <summary>
        /// PC or EV
        /// </summary>
        public BoardType Type
        {
            get;
            set;
        }
        /// <summary>
        /// Communication chip XML description
        /// </summary>
        public string XmlDescription
        {
            get;
            set;
        }
        /// <summary>
        /// Is the device connected to the PC
        /// </summary>
        public bool IsConnected
        {
            get;
            set;
        }
        /// <summary>
        /// UART or SPI
        /// </summary>
        public List<string> Communication
        {
            get;
            set;
        }
        public bool Reconnecting
        {
            get;
            set;
        }
        public bool IsDual
        {
            get; 
            set;
        }
    }

    // The domain object for the main response information class.
    public class ResponseInformation
    {
        /// <summary>
        /// Both severities default to StatusbarEntry, so a message that nobody classifies shows in
        /// the GUI without needing acknowledgement.
        /// </summary>
        public ResponseInformation()
        {
            // Inits with default values
            SuccessSeverity = SeverityEnum.StatusbarEntry;
            ErrorSeverity = SeverityEnum.StatusbarEntry;
            ErrorMessage = string.Empty;
            SuccessMessage = string.Empty;
            // Empty rather than null, so callers can compare or concatenate the texts without null
            // checks.
            ChipResponse = string.Empty;
            MessageSource = string.Empty;
            // Starts as false; only code that sets it marks a response as an acknowledgement.
            IsAck = false;
        }

        // required for GUI messages are seen directly, log files messages are not
        public SeverityEnum SuccessSeverity { get; set; }
        // required for GUI messages are seen directly, log files messages are not
        public SeverityEnum ErrorSeverity { get; set; }
        public string ErrorMessage { get; set; }
        public string SuccessMessage { get; set; }
        // the message that comes back from the chip
        public string ChipResponse { get; set; }
        // describes the channel the message originates originated from
        public string MessageSource { get; set; }
        public bool IsAck { get; set; }
    }
}
