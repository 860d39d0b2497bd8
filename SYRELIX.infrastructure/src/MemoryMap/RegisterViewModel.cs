using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// A register of a chip memory: its address, its value as edited (Value) and as last read from
    /// or written to the chip (MemoryValue), both 4-digit hex text, and its bit fields. Setting a
    /// value sets the bit fields' values from it, and changing a bit field's Value puts its bits
    /// back into the register's Value.
    /// </summary>
    public class RegisterViewModel : ViewModelBase
    {
        #region ** fields
        private string _name;
        private uint _address;
        private string _value;
        private string _memoryValue;
        private string _description;
        private uint _tabNumber;
        private bool _readOnly;
        private bool _writeOnly;
        private ObservableCollection<BitsRegisterViewModel> _registerBits;
        private bool _updatingBits;
        #endregion

        /// <param name="name">Register name, e.g. "sysconf1".</param>
        /// <param name="address">Address within its memory, hex text such as "0x09".</param>
        /// <param name="value">Start value, hex text.</param>
        /// <param name="description">Text describing the register.</param>
        /// <param name="tabNumber">Configuration tab the register is shown on (decimal text).</param>
        /// <param name="readOnly">"true" when the register cannot be written.</param>
        /// <param name="writeOnly">"true" when the register cannot be read.</param>
        /// <param name="registerBits">Its bit fields.</param>
        /// <param name="memoryTypeIndex">Index of the memory type holding it.</param>
        /// <remarks>Empty strings give a blank filler cell: address 0, value "", not read-only.</remarks>
        public RegisterViewModel(string name, string address, string value, string description, string tabNumber,
            string readOnly, string writeOnly, ObservableCollection<BitsRegisterViewModel> registerBits, int memoryTypeIndex)
        {
            _name = name;
            _address = MemoryMapParse.Hex(address);
            _description = description;
            _tabNumber = MemoryMapParse.Decimal(tabNumber);
            _readOnly = MemoryMapParse.Flag(readOnly);
            _writeOnly = MemoryMapParse.Flag(writeOnly);
            _registerBits = registerBits ?? new ObservableCollection<BitsRegisterViewModel>();
            foreach (var bits in _registerBits)
            {
                bits.PropertyChanged += Bits_PropertyChanged;
            }
            Value = value;
            MemoryValue = value;
        }

        #region ** properties
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); }
        }

        public uint Address
        {
            get { return _address; }
            set { _address = value; RaisePropertyChanged(() => Address); }
        }

        /// <summary>
        /// Value as edited, 4-digit hex text; sets the bit fields' Value.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetBits(value, false);
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Value last read from or written to the chip, 4-digit hex text; sets the bit fields'
        /// MemoryValue.
        /// </summary>
        public string MemoryValue
        {
            get { return _memoryValue; }
            set
            {
                _memoryValue = value;
                SetBits(value, true);
                RaisePropertyChanged(() => MemoryValue);
            }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged(() => Description); }
        }

        public uint TabNumber
        {
            get { return _tabNumber; }
            set { _tabNumber = value; RaisePropertyChanged(() => TabNumber); }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; RaisePropertyChanged(() => ReadOnly); }
        }

        public bool WriteOnly
        {
            get { return _writeOnly; }
            set { _writeOnly = value; RaisePropertyChanged(() => WriteOnly); }
        }

        public ObservableCollection<BitsRegisterViewModel> RegisterBits
        {
            get { return _registerBits; }
        }
        #endregion

        #region ** bit fields

        /// <summary>
        /// Copies each field's bits out of a register value. Text that is empty or not hex leaves
        /// the fields as they are.
        /// </summary>
        private void SetBits(string hexValue, bool memory)
        {
            uint register;
            if (_registerBits == null || !TryParseHex(hexValue, out register))
            {
                return;
            }

            _updatingBits = true;
            try
            {
                foreach (var bits in _registerBits)
                {
                    int field = (int)((register >> bits.Shift) & bits.Mask);
                    if (memory)
                        bits.MemoryValue = field;
                    else
                        bits.Value = field;
                }
            }
            finally
            {
                _updatingBits = false;
            }
        }

        /// <summary>
        /// A field edited on its own puts its bits back into Value, keeping the other bits.
        /// </summary>
        private void Bits_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_updatingBits || e.PropertyName != "Value")
            {
                return;
            }

            var bits = (BitsRegisterViewModel)sender;
            uint register;
            TryParseHex(_value, out register);
            register = (register & ~(bits.Mask << bits.Shift)) | (((uint)bits.Value & bits.Mask) << bits.Shift);
            _value = register.ToString("X4");
            RaisePropertyChanged(() => Value);
        }

        private static bool TryParseHex(string text, out uint value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                value = MemoryMapParse.Hex(text);
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
            catch (System.OverflowException)
            {
                return false;
            }
        }

        #endregion
    }
}
