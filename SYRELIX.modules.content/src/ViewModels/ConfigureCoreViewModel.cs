using System.Collections.ObjectModel;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the register bits and registers of one memory type shown on the chosen configuration
    /// tab, and the I2C slave addresses derived from the sysconf1 register.
    /// </summary>
    public class ConfigureCoreViewModel : ViewModelBase
    {
        #region fields
        private int _choosenMemoryType;
        private ObservableCollection<string> _memoryTypesList = new ObservableCollection<string>();
        private ObservableCollection<BitsRegisterViewModel> _memoryBit = new ObservableCollection<BitsRegisterViewModel>();
        private ObservableCollection<RegisterViewModel> _memoryRegister = new ObservableCollection<RegisterViewModel>();
        private string _i2CAddrVisibility = "Collapsed";
        private string _i2CSlaveAddr1 = "";
        private string _i2CSlaveAddr1x = "";
        private string _i2CSlaveAddr1m = "";
        private string _i2CSlaveAddr2 = "";
        private string _i2CSlaveAddr2x = "";
        private string _i2CSlaveAddr2m = "";
        #endregion fields

        #region properties
        /// <summary>
        /// Index of the memory type whose registers are listed.
        /// </summary>
        public int ChoosenMemoryType
        {
            get { return _choosenMemoryType; }
            set
            {
                _choosenMemoryType = value;
                RaisePropertyChanged(() => ChoosenMemoryType);
            }
        }

        /// <summary>
        /// Names of the memory types; the presenter fills it once.
        /// </summary>
        public ObservableCollection<string> MemoryTypesList
        {
            get { return _memoryTypesList; }
            set
            {
                _memoryTypesList = value;
                RaisePropertyChanged(() => MemoryTypesList);
            }
        }

        /// <summary>
        /// Bit fields on the tab, grouped as editable text boxes, read-only text boxes, editable
        /// combo boxes and read-only combo boxes.
        /// </summary>
        public ObservableCollection<BitsRegisterViewModel> MemoryBit
        {
            get { return _memoryBit; }
            set
            {
                _memoryBit = value;
                RaisePropertyChanged(() => MemoryBit);
            }
        }

        /// <summary>
        /// Whole registers on the tab.
        /// </summary>
        public ObservableCollection<RegisterViewModel> MemoryRegister
        {
            get { return _memoryRegister; }
            set
            {
                _memoryRegister = value;
                RaisePropertyChanged(() => MemoryRegister);
            }
        }

        /// <summary>
        /// Name of a Visibility value for the I2C address panel.
        /// </summary>
        public string I2CAddrVisibility
        {
            get { return _i2CAddrVisibility; }
            set
            {
                _i2CAddrVisibility = value;
                RaisePropertyChanged(() => I2CAddrVisibility);
            }
        }

        /// <summary>
        /// The low (or only) I2C slave address.
        /// </summary>
        public string I2CSlaveAddr1
        {
            get { return _i2CSlaveAddr1; }
            set
            {
                _i2CSlaveAddr1 = value;
                RaisePropertyChanged(() => I2CSlaveAddr1);
            }
        }

        /// <summary>
        /// Which ADR pin level gives the low address.
        /// </summary>
        public string I2CSlaveAddr1x
        {
            get { return _i2CSlaveAddr1x; }
            set
            {
                _i2CSlaveAddr1x = value;
                RaisePropertyChanged(() => I2CSlaveAddr1x);
            }
        }

        /// <summary>
        /// "*" when the low address is the one in the communication settings.
        /// </summary>
        public string I2CSlaveAddr1m
        {
            get { return _i2CSlaveAddr1m; }
            set
            {
                _i2CSlaveAddr1m = value;
                RaisePropertyChanged(() => I2CSlaveAddr1m);
            }
        }

        /// <summary>
        /// The high I2C slave address.
        /// </summary>
        public string I2CSlaveAddr2
        {
            get { return _i2CSlaveAddr2; }
            set
            {
                _i2CSlaveAddr2 = value;
                RaisePropertyChanged(() => I2CSlaveAddr2);
            }
        }

        /// <summary>
        /// Which ADR pin level gives the high address.
        /// </summary>
        public string I2CSlaveAddr2x
        {
            get { return _i2CSlaveAddr2x; }
            set
            {
                _i2CSlaveAddr2x = value;
                RaisePropertyChanged(() => I2CSlaveAddr2x);
            }
        }

        /// <summary>
        /// "*" when the high address is the one in the communication settings.
        /// </summary>
        public string I2CSlaveAddr2m
        {
            get { return _i2CSlaveAddr2m; }
            set
            {
                _i2CSlaveAddr2m = value;
                RaisePropertyChanged(() => I2CSlaveAddr2m);
            }
        }
        #endregion properties
    }
}
