// Stand-in for HidSharp's local device list: it holds the simulated EVKIT comboards instead of the
// machine's USB devices.
namespace EvkitBoard
{
    using System.Collections.Generic;
    using System.Linq;
    using HidSharp;

    /// <summary>Lists one HID device per attached board in <see cref="Boards"/>.</summary>
    public class EvkitDeviceList : DeviceList
    {
        #region ** fields
        private readonly Dictionary<SimulatedBoard, EvkitHidDevice> _devices = new Dictionary<SimulatedBoard, EvkitHidDevice>();
        #endregion

        #region ** ctor
        public EvkitDeviceList()
        {
            Boards = new List<SimulatedBoard>();
        }
        #endregion

        #region ** properties
        /// <summary>The boards on the simulated USB; add or remove to plug or unplug one.</summary>
        public List<SimulatedBoard> Boards { get; private set; }

        public override bool AreDriversBeingInstalled
        {
            get { return false; }
        }
        #endregion

        #region ** DeviceList
        /// <summary>
        /// One device object per board, kept across calls as HidSharp does. A type-2 board in
        /// bootloader mode is a serial port, not a HID device, so it is not listed.
        /// </summary>
        public override IEnumerable<Device> GetAllDevices()
        {
            lock (_devices)
            {
                List<Device> devices = new List<Device>();
                foreach (SimulatedBoard board in Boards.Where(b => b.Attached && !(b.InBootloader && b.Kind == EvkitBoardKind.Type2)))
                {
                    EvkitHidDevice device;
                    if (!_devices.TryGetValue(board, out device))
                    {
                        device = new EvkitHidDevice(board);
                        _devices[board] = device;
                    }
                    devices.Add(device);
                }
                return devices;
            }
        }
        #endregion
    }
}
