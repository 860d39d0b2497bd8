using System.Collections.ObjectModel;
using System.Windows.Input;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// One memory of the chip (e.g. NVM, SRB, SFR) as the chip description lists it: its registers,
    /// the offsets its reads and writes are addressed with, and the read/write buttons the memory
    /// screens show for it.
    /// </summary>
    public class MemoryTypeViewModel : ViewModelBase
    {
        #region ** fields
        private string _name;
        private ObservableCollection<RegisterViewModel> _registers;
        private uint _readOffset;
        private uint _writeOffset;
        private bool _buttonIsVisible;
        private string _buttonWriteContent;
        private ICommand _read;
        private ICommand _write;
        #endregion

        /// <param name="name">Memory name, e.g. "NVM".</param>
        /// <param name="readOffset">Added to a register address to read it.</param>
        /// <param name="writeOffset">Added to a register address to write it.</param>
        /// <param name="registers">The registers, in ascending address order.</param>
        public MemoryTypeViewModel(string name, uint readOffset, uint writeOffset, ObservableCollection<RegisterViewModel> registers)
        {
            _name = name;
            _readOffset = readOffset;
            _writeOffset = writeOffset;
            _registers = registers ?? new ObservableCollection<RegisterViewModel>();
            _buttonIsVisible = true;
            _buttonWriteContent = "Write";
        }

        #region ** properties
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); }
        }

        public ObservableCollection<RegisterViewModel> Registers
        {
            get { return _registers; }
            set { _registers = value; RaisePropertyChanged(() => Registers); }
        }

        public uint ReadOffset
        {
            get { return _readOffset; }
            set { _readOffset = value; RaisePropertyChanged(() => ReadOffset); }
        }

        public uint WriteOffset
        {
            get { return _writeOffset; }
            set { _writeOffset = value; RaisePropertyChanged(() => WriteOffset); }
        }

        /// <summary>
        /// Whether the screen shows this memory's read/write buttons.
        /// </summary>
        public bool ButtonIsVisible
        {
            get { return _buttonIsVisible; }
            set { _buttonIsVisible = value; RaisePropertyChanged(() => ButtonIsVisible); }
        }

        /// <summary>
        /// Caption of the write button.
        /// </summary>
        public string ButtonWriteContent
        {
            get { return _buttonWriteContent; }
            set { _buttonWriteContent = value; RaisePropertyChanged(() => ButtonWriteContent); }
        }

        /// <summary>
        /// Command of the read button; the screen that shows the memory sets it.
        /// </summary>
        public ICommand Read
        {
            get { return _read; }
            set { _read = value; RaisePropertyChanged(() => Read); }
        }

        /// <summary>
        /// Command of the write button; the screen that shows the memory sets it.
        /// </summary>
        public ICommand Write
        {
            get { return _write; }
            set { _write = value; RaisePropertyChanged(() => Write); }
        }
        #endregion
    }
}
