/*
 * Opens the error, communication or calibration log, or the log folder, each returning success.
 * The paths are settable, and the process of the last opened file is kept.
 */
using System;
using System.Diagnostics;

namespace SYRELIX.services.Interfaces
{
    public interface ILogfileViewerService
    {
        bool OpenErrorLogfile();

        bool OpenCommunicationLogfile();

        bool OpenCalibrationLogfile();

        bool OpenLogfileFolder();

        String CommunicationLogfilePath { set; get; }

        String ErrorLogfilePath { set; get; }

        String CalibrationLogfilePath { set; get; }

        String LogfileFolder { set; get; }

        Process LastOpenFile { set; get; }
    }
}
