/*
 * Holds one board's product name, hardware and firmware versions, and firmware file name. The
 * parameterless constructor uses empty strings and default versions instead of nulls.
 */
namespace SYRELIX.services
{
    using System;

    internal class Board
    {
        public string Product;
        public Version HW;
        public Version FW;
        public string FirmwareFile;

        public Board()
        {
            Product = "";
            HW = new Version();
            FW = new Version();
            FirmwareFile = "";
        }

        /// <summary>
        /// Stores the arguments as given, without checks.
        /// </summary>
        public Board(string product, Version hw, Version fw, string firmwareFile)
        {
            Product = product;
            HW = hw;
            FW = fw;
            FirmwareFile = firmwareFile;
        }
    }
}
