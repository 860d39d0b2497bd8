namespace SYRELIX.infrastructure
{
    /// <summary>
    /// A communication interface the chip description lists: "I2C", "SPI" or "cJTAG".
    /// </summary>
    public class InterfaceViewModel : ViewModelBase
    {
        private string _name;

        public InterfaceViewModel(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(() => Name); }
        }
    }
}
