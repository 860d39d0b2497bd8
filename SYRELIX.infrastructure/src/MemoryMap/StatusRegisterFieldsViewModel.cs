namespace SYRELIX.infrastructure
{
    /// <summary>
    /// A field of the chip's status register as the status display shows it: its name and value.
    /// </summary>
    public class StatusRegisterFieldsViewModel : ViewModelBase
    {
        private string _name;
        private string _value;

        public StatusRegisterFieldsViewModel(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged(() => Value); }
        }
    }
}
