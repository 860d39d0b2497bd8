using System.Collections.Generic;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// A bit field of a register: bits StartBit..EndBit, shown on a configuration tab as a text box
    /// or as a combo box of the descriptions in DescRangeList. Its value follows the register's
    /// value and the other way round (see <see cref="RegisterViewModel"/>).
    /// </summary>
    public class BitsRegisterViewModel : ViewModelBase
    {
        #region ** fields
        private string _name;
        private string _description;
        private string _startBit;
        private string _endBit;
        private string _elementType;
        private uint _tabNumber;
        private bool _readOnly;
        private List<string> _descRangeList;
        private int _value;
        private int _memoryValue;
        #endregion

        /// <param name="name">Field name, e.g. "vdda_3v_5v".</param>
        /// <param name="description">Text shown beside the field.</param>
        /// <param name="startBit">Lowest bit, hex text such as "0x08".</param>
        /// <param name="endBit">Highest bit, hex text.</param>
        /// <param name="elementType">"TextBox", or "ComboBox" for a field chosen from DescRangeList.</param>
        /// <param name="tabNumber">Configuration tab the field is shown on (decimal text).</param>
        /// <param name="readOnly">"true" when the field cannot be written.</param>
        /// <param name="descRangeList">Description of each value, indexed by the value.</param>
        public BitsRegisterViewModel(string name, string description, string startBit, string endBit, string elementType,
            string tabNumber, string readOnly, List<string> descRangeList)
        {
            _name = name;
            _description = description;
            _startBit = startBit;
            _endBit = endBit;
            _elementType = elementType;
            _tabNumber = MemoryMapParse.Decimal(tabNumber);
            _readOnly = MemoryMapParse.Flag(readOnly);
            _descRangeList = descRangeList ?? new List<string>();
        }

        #region ** properties
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged(() => Description); }
        }

        public string StartBit
        {
            get { return _startBit; }
            set { _startBit = value; RaisePropertyChanged(() => StartBit); }
        }

        public string EndBit
        {
            get { return _endBit; }
            set { _endBit = value; RaisePropertyChanged(() => EndBit); }
        }

        public string ElementType
        {
            get { return _elementType; }
            set { _elementType = value; RaisePropertyChanged(() => ElementType); }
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

        public List<string> DescRangeList
        {
            get { return _descRangeList; }
            set { _descRangeList = value; RaisePropertyChanged(() => DescRangeList); }
        }

        /// <summary>
        /// Value of the field as edited (bits shifted down to bit 0).
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Value of the field as last read from or written to the chip.
        /// </summary>
        public int MemoryValue
        {
            get { return _memoryValue; }
            set
            {
                if (_memoryValue == value) return;
                _memoryValue = value;
                RaisePropertyChanged(() => MemoryValue);
            }
        }

        /// <summary>
        /// Lowest bit of the field.
        /// </summary>
        internal int Shift
        {
            get { return (int)MemoryMapParse.Hex(_startBit); }
        }

        /// <summary>
        /// Mask of the field's bits, before shifting.
        /// </summary>
        internal uint Mask
        {
            get
            {
                int width = (int)MemoryMapParse.Hex(_endBit) - Shift + 1;
                return width >= 32 ? uint.MaxValue : (1u << width) - 1;
            }
        }
        #endregion
    }
}
