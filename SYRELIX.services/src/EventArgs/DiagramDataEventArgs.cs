/*
 * Immutable event payload for one pressure and temperature sample.
 */
using System;

namespace SYRELIX.services.EventArgs
{
    public class DiagramDataEventArgs : System.EventArgs
    {
        public int TemperatureData { get; private set; }
        public int PressureData { get; private set; }
        public int PressureRawData { get; private set; }

        /// <summary>
        /// Arguments run raw pressure, pressure, temperature, which is the reverse of the property
        /// order, so callers must match this signature and not the property list.
        /// </summary>
        public DiagramDataEventArgs(int pressureRawData, int pressureData, int temperatureData)
        {
            TemperatureData = temperatureData;
            PressureData = pressureData;
            PressureRawData = pressureRawData;
        }
    }
}
