// Stand-in for the EVKIT comboard on USB: plugs a simulated board (with its sensor ICs) into
// HidSharp by replacing DeviceList.Local, so EVKComLIB.EVKComm runs unchanged against it.
namespace EvkitBoard
{
    using System.Reflection;
    using HidSharp;

    /// <summary>Entry point of the stand-in, for the test or run that wants it.</summary>
    public static class EvkitBoardStandIn
    {
        /// <summary>The list installed by the last <see cref="PlugIn"/>; more boards can be added to its Boards.</summary>
        public static EvkitDeviceList DeviceList { get; private set; }

        /// <summary>
        /// Sets HidSharp's DeviceList.Local (a private setter) to a new list holding one
        /// simulated board of the given kind, and returns that board.
        /// </summary>
        public static SimulatedBoard PlugIn(EvkitBoardKind kind = EvkitBoardKind.Type1)
        {
            SimulatedBoard board = new SimulatedBoard(kind);
            EvkitDeviceList list = new EvkitDeviceList();
            list.Boards.Add(board);
            typeof(HidSharp.DeviceList).GetProperty("Local", BindingFlags.Public | BindingFlags.Static)
                .GetSetMethod(true).Invoke(null, new object[] { list });
            DeviceList = list;
            return board;
        }
    }
}
