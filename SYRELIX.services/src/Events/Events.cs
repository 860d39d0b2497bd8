using Microsoft.Practices.Prism.Events;
using SYRELIX.services.EventArgs;

namespace SYRELIX.services.Events
{
    /// <summary>
    /// Id of a device whose identification changed.
    /// </summary>
    public class ActiveDevicesChangedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// "enable" or "disable" the background monitoring.
    /// </summary>
    public class BackgroundMonitoringEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// True blocks the console's script execution.
    /// </summary>
    public class BlockExecuteScriptEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Name of the view or tab to show.
    /// </summary>
    public class ChangeViewEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The board link is busy; the payload names the state.
    /// </summary>
    public class CommunicationBusyEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Request to connect ("connect").
    /// </summary>
    public class ConnectEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// "connected" or "disconnected" when a USB device comes or goes.
    /// </summary>
    public class ConnectedUSBDeviceEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The content region changed to the described memory area.
    /// </summary>
    public class ContentRegionChangeEvent : CompositePresentationEvent<ContentRegionChangeEventArgs>
    {
    }

    /// <summary>
    /// Name of the calibration wizard page now shown.
    /// </summary>
    public class CurrentCalibrationViewEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Number of the configure tab to select.
    /// </summary>
    public class CurrentConfigureViewEvent : CompositePresentationEvent<uint>
    {
    }

    /// <summary>
    /// Name of the view now shown.
    /// </summary>
    public class CurrentViewEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Request to disconnect ("disconnect").
    /// </summary>
    public class DisconnectEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// {enabled, set from connect} of the automatic SWR write.
    /// </summary>
    public class EnableAutoSWRWriteEvent : CompositePresentationEvent<bool[]>
    {
    }

    /// <summary>
    /// A connection to the board has been established.
    /// </summary>
    public class EstablishConnectionEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A firmware update of the communication board finished.
    /// </summary>
    public class FirmwareUpdateCompletedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Firmware update progress in percent ("" at the start).
    /// </summary>
    public class FirmwareUpdateEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Switch the automatic gain control off on the gain/offset screen.
    /// </summary>
    public class GainOffsetSetOffAGC : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Switch the automatic gain control on on the gain/offset screen.
    /// </summary>
    public class GainOffsetSetOnAGC : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Cosine offset compensation value.
    /// </summary>
    public class GetCosCompensationEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Sine offset compensation value.
    /// </summary>
    public class GetSinCompensationEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Initialize the output pins of the module.
    /// </summary>
    public class InitializeModuleOutputPins : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// The licence was accepted (true) or declined (false).
    /// </summary>
    public class LicenseStatusChangedEvent : CompositePresentationEvent<bool?>
    {
    }

    /// <summary>
    /// A memory dump was loaded while no board is connected.
    /// </summary>
    public class LoadMemoryDumpAndDisconnectedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// New state of the measurement workers.
    /// </summary>
    public class MeasurementsChangeState : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// New state of the monitoring.
    /// </summary>
    public class MonitoringStateEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A connection attempt has started.
    /// </summary>
    public class NowConnectingEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Name of the output mode just written.
    /// </summary>
    public class OutputModeChanged : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A password was accepted and the access level changed.
    /// </summary>
    public class PasswordAcceptedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Read the whole chip memory.
    /// </summary>
    public class ReadAllMemoryEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Index of the memory type to read.
    /// </summary>
    public class ReadClickEvent : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Request to reset the sensor IC.
    /// </summary>
    public class RequestResetICEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Reset the connection state of the function screen.
    /// </summary>
    public class ResetConnectionStateEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A script run finished.
    /// </summary>
    public class ScriptExecutingFinishedEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Result text of one script line.
    /// </summary>
    public class ScriptPartialResultEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A device was selected (true) or deselected.
    /// </summary>
    public class SelectedDeviceEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// The selected module changed.
    /// </summary>
    public class SelectedModuleIndexChangeEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Set the default IC check setting.
    /// </summary>
    public class SetDefaultIcCheck : CompositePresentationEvent<int>
    {
    }

    /// <summary>
    /// Switch the AGC indicator off.
    /// </summary>
    public class SetIndicatorOffAGC : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Switch the AGC indicator on.
    /// </summary>
    public class SetIndicatorOnAGC : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Calibration setup chosen ("0" by hand, "1" motor).
    /// </summary>
    public class SetupChosenEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Text for the status bar, or "[n]" for progress n.
    /// </summary>
    public class ShowStatusMessageEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// A program update is available.
    /// </summary>
    public class UpdateAvailableEvent : CompositePresentationEvent<UpdateInfo>
    {
    }

    /// <summary>
    /// True quits the program to update it.
    /// </summary>
    public class UpdateProgramEvent : CompositePresentationEvent<bool?>
    {
    }

    /// <summary>
    /// Title of the dialog window that is closing.
    /// </summary>
    public class WindowClosingEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The main window was resized.
    /// </summary>
    public class WindowResizeEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// AGC mode chosen by the gain stage wizard.
    /// </summary>
    public class WizardChangeAgcMode : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Switch the AGC off from a wizard.
    /// </summary>
    public class WizardSetOffAGCEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Switch the AGC on from a wizard.
    /// </summary>
    public class WizardSetOnAGCEvent : CompositePresentationEvent<bool>
    {
    }

    /// <summary>
    /// Index of the memory type to write.
    /// </summary>
    public class WriteClickEvent : CompositePresentationEvent<int>
    {
    }
}
