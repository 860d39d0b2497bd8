/*
 * Declares enums for the chip mode, the service life cycle, GUI activity and GUI events. Also
 * declares an interface for shared communication state. That state holds flags for reads in and
 * out of command mode, AGC and diag monitoring with text states, and a pending reset. Two managers
 * each take an event as text and answer with text.
 */
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SYRELIX.services
{
    public enum ICState
    {
        Command,
        Normal
    };

    public enum ServiceState
    {
        Stopped,
        Starting,
        Running,
        Stopping
    };

    public enum GUIState
    {
        Measuring,
        Monitoring,
        Idle
    };

    public enum GUIEvents
    {
        StartMeasurements,
        StopMeasurements,
        RefreshDiag,
        RefreshAGC
    };
}

namespace SYRELIX.services.Interfaces
{
    public interface ICommunicationState
    {
        bool ReadingNotInCMDModeFinished { set; get; }
        bool ReadingInCMDModeFinished { set; get; }
        bool InCMDMode { set; get; }
        bool ReadingInCMDModeTabFinished { set; get; }

        bool AGCMonitoringEnabled { set; get; }
        string AGCMonitoringState { set; get; }

        bool DiagMonitoringEnabled { set; get; }
        string DiagMonitoringState { set; get; }

        bool PendingReset { set; get; }

        string StateMgr(string stateEvent);

        string GUITaskMgr(string taskEvent);
        string Task { get; set; }
        string BtnState { get; set; }

    }
}
