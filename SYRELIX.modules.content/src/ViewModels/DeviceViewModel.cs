using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// One comboard in the device list: the domain device it stands for, its shown name and id, the
    /// colour of its marker and whether it is the connected board.
    /// </summary>
    public class DeviceViewModel : ViewModelBase
    {
        #region fields
        private string _id;
        private string _name;
        private string _rectangleColor = "LightGray";
        private bool _isConnected;
        private readonly Device _device;
        #endregion fields

        #region properties
        /// <summary>
        /// USB id of the comboard.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// Shown name: the board name, or the loaded description file while connected.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Colour of the marker beside the name, as a colour name or #rrggbb text.
        /// </summary>
        public string RectangleColor
        {
            get { return _rectangleColor; }
            set
            {
                _rectangleColor = value;
                RaisePropertyChanged(() => RectangleColor);
            }
        }

        /// <summary>
        /// True for the board the program is connected to.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                RaisePropertyChanged(() => IsConnected);
            }
        }

        /// <summary>
        /// The domain device this entry stands for.
        /// </summary>
        public Device Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Kind of the comboard, taken from its device.
        /// </summary>
        public BoardType Type
        {
            get { return _device.Type; }
        }
        #endregion properties

        #region constructors
        /// <summary>
        /// Takes id, name and connection state from the device.
        /// </summary>
        public DeviceViewModel(Device device)
        {
            _device = device;
            _id = device.Id;
            _name = device.Name;
            _isConnected = device.IsConnected;
        }
        #endregion constructors
    }
}
