/*
 * Holds the bindable communication settings for I2C and SPI. These cover the bus speed choices,
 * primary and secondary I2C addresses, three SPI bits, two pin-named boolean options, an
 * integrity-check flag, and flags enabling the SPI and auxiliary I2C settings. Each numeric setter
 * first brings its input into range and then raises change notification, so bound controls show
 * the stored value rather than what was typed. Speed indices are kept non-negative and the SPI
 * bits are held to 0 or 1. Saving is exposed only as an assignable command, and the class itself
 * reads or writes no device.
 */
using SYRELIX.domain.CollectionPatterns;
using SYRELIX.infrastructure;
using Unity;
using System.Collections.Generic;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    public class CommSettingsViewModel : ViewModelBase
    {
        private ICommand _saveSettingsCommand;
        /// <summary>
        /// Upper bound used by both I2C address setters.
        /// </summary>
        const byte _maxByte = 255;      // Max value of a byte
        /// <summary>
        /// Upper bound for the SPI bit properties, which are bytes holding a single bit.
        /// </summary>
        const byte _maxBool = 1;        // Max value of a bool
        private int _I2CSpeedIndex = 0;
        private bool _IntegrityCheck = true;
        private bool _IsSDA_SCL = false;
        /// <summary>
        /// Defaults to true while IsSDA_SCL defaults to false. The two are independent fields, and
        /// neither setter clears the other.
        /// </summary>
        private bool _IsCOSP_SINP = true;
        // SPI Settings
        private int _SPISpeed = 0;
        private byte _I2CAddress =0x00;
        private byte _I2CAddress2 = 0x00;
        private byte _SPIDORD = 0;
        private byte _SPICPOL = 0;
        private byte _SPICPHA = 0;
        /// <summary>
        /// The selected item and I2CSpeedIndex are separate fields, and neither setter updates the
        /// other.
        /// </summary>
        private EnumIntPattern _I2CSpeedItem;
        private IEnumerable<EnumIntPattern> _I2CSpeedCollection;
        private bool _enableSPISettings = false;
        private bool _enableI2CAuxSettings = false;
        public IEnumerable<EnumIntPattern> I2CSpeedCollection
        {
            get { return _I2CSpeedCollection; }
            set
            {
                // Skips the notification when the same collection, or one that Equals treats as
                // equal, is assigned again. None of the other setters here make this check.
                if (object.Equals(value, _I2CSpeedCollection)) return;
                _I2CSpeedCollection = value;
                RaisePropertyChanged(() => I2CSpeedCollection);
            }
        }
        public ICommand SaveSettingsCommand
        {
            get { return _saveSettingsCommand; }
            set
            {
                _saveSettingsCommand = value;
                RaisePropertyChanged(() => SaveSettingsCommand);
            }
        }
        public int I2CSpeedIndex
        {
            get { return _I2CSpeedIndex; }
            set
            {
                // Negative indices are clamped to 0, so -1 stores 0. There is no upper bound
                // against the size of I2CSpeedCollection, and the notification is raised even when
                // the value is unchanged.
                if (value < 0)
                    _I2CSpeedIndex = 0;
                else
                    _I2CSpeedIndex = value;
                RaisePropertyChanged(() => I2CSpeedIndex);
            }
        }
        public EnumIntPattern I2CSpeedItem
        {
            get { return _I2CSpeedItem; }
            set
            {
                _I2CSpeedItem = value;
                RaisePropertyChanged(() => I2CSpeedItem);
            }
        }
        public int SPISpeed
        {
            get { return _SPISpeed; }
            set
            {
                // Uses the same floor at 0 as I2CSpeedIndex: -5 becomes 0 and 12 is kept.
                if (value < 0)
                    _SPISpeed = 0;
                else
                    _SPISpeed = value;
                RaisePropertyChanged(() => SPISpeed);
            }
        }
        /// <summary>
        /// Primary I2C address. The setter keeps it within 0x00–0xFF and always notifies.
        /// I2CAddress2 follows the same rule.
        /// </summary>
        public byte I2CAddress
        {
            get { return _I2CAddress; }
            set
            {
                if (value > _maxByte)
                    _I2CAddress = 0xFF;
                else if (value < 0)
                    _I2CAddress = 0x00;
                else
                    _I2CAddress = value;
                RaisePropertyChanged(() => I2CAddress);
            }
        }
        public byte I2CAddress2
        {
            get { return _I2CAddress2; }
            set
            {
                if (value > _maxByte)
                    _I2CAddress2 = 0xFF;
                else if (value < 0)
                    _I2CAddress2 = 0x00;
                else
                    _I2CAddress2 = value;
                RaisePropertyChanged(() => I2CAddress2);
            }
        }
        public byte SPIDORD
        {
            get { return _SPIDORD; }
            set
            {
                // Values above 1 are stored as 1, so any nonzero byte turns the bit on: 5 becomes
                // 1 and 0 stays 0. SPICPOL and SPICPHA use the same rule.
                if (value > _maxBool)
                    _SPIDORD = 0x01;
                else if (value < 0)
                    _SPIDORD = 0x00;
                else
                    _SPIDORD = value;
                RaisePropertyChanged(() => SPIDORD);
            }
        }
        public byte SPICPOL
        {
            get { return _SPICPOL; }
            set
            {
                if (value > _maxBool)
                    _SPICPOL = 0x01;
                else if (value < 0)
                    _SPICPOL = 0x00;
                else
                    _SPICPOL = value;
                RaisePropertyChanged(() => SPICPOL);
            }
        }
        public byte SPICPHA
        {
            get { return _SPICPHA; }
            set
            {
                if (value > _maxBool)
                    _SPICPHA = 0x01;
                else if (value < 0)
                    _SPICPHA = 0x00;
                else
                    _SPICPHA = value;
                RaisePropertyChanged(() => SPICPHA);
            }
        }
        public bool IsSDA_SCL
        {
            get { return _IsSDA_SCL; }
            set
            {
                _IsSDA_SCL = value;
                RaisePropertyChanged(() => IsSDA_SCL);
            }
        }
        public bool IsCOSP_SINP
        {
            get { return _IsCOSP_SINP; }
            set
            {
                _IsCOSP_SINP = value;
                RaisePropertyChanged(() => IsCOSP_SINP);
            }
        }
        public bool IntegrityCheck
        {
            get { return _IntegrityCheck; }
            set
            {
                _IntegrityCheck = value;
                RaisePropertyChanged(() => IntegrityCheck);
            }
        }
        /// <summary>
        /// A plain flag with no link to the SPI fields, which keep their values while it is false.
        /// EnableI2CAuxSettings works the same way for the second address.
        /// </summary>
        public bool EnableSPISettings
        {
            get { return _enableSPISettings; }
            set
            {
                _enableSPISettings = value;
                RaisePropertyChanged(() => EnableSPISettings);
            }
        }
        public bool EnableI2CAuxSettings
        {
            get { return _enableI2CAuxSettings; }
            set
            {
                _enableI2CAuxSettings = value;
                RaisePropertyChanged(() => EnableI2CAuxSettings);
            }
        }
    }
}
