// Stand-in for the HidSharp device of the EVKIT comboard: the USB identity (path, VID/PID, strings)
// of a simulated board, opening streams to it.
namespace EvkitBoard
{
    using System;
    using System.IO;
    using HidSharp;

    /// <summary>The HID device a simulated board enumerates as; reports are 65 bytes with report id 0.</summary>
    public class EvkitHidDevice : HidDevice
    {
        #region ** fields
        private readonly SimulatedBoard _board;
        #endregion

        #region ** ctor
        public EvkitHidDevice(SimulatedBoard board)
        {
            _board = board;
        }
        #endregion

        #region ** properties
        public SimulatedBoard Board
        {
            get { return _board; }
        }

        public override string DevicePath
        {
            get { return _board.DevicePath; }
        }

        public override int VendorID
        {
            get { return _board.VendorId; }
        }

        public override int ProductID
        {
            get { return _board.ProductId; }
        }

        public override int ReleaseNumberBcd
        {
            // Every simulated board reports the fixed release number 0x0100, whereas HidSharp
            // reads the bcdDevice value from the device's USB descriptor.
            get { return 0x0100; }
        }
        #endregion

        #region ** HidDevice
        public override string GetFileSystemName()
        {
            return _board.DevicePath;
        }

        public override string GetFriendlyName()
        {
            return _board.ProductName;
        }

        public override string GetManufacturer(GetStringFlags flags)
        {
            return _board.Manufacturer;
        }

        public override string GetProductName(GetStringFlags flags)
        {
            return _board.ProductName;
        }

        public override string GetSerialNumber(GetStringFlags flags)
        {
            return _board.SerialNumber;
        }

        public override int GetMaxInputReportLength()
        {
            return 65;
        }

        public override int GetMaxOutputReportLength()
        {
            return 65;
        }

        public override int GetMaxFeatureReportLength()
        {
            return 0;
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            if (!_board.Attached)
            {
                throw new IOException("The board is not connected.");
            }
            return new EvkitHidStream(this, _board);
        }
        #endregion
    }
}
