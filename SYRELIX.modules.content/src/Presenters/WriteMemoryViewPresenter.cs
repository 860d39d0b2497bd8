/*
 * Writes a firmware file to the selected device and shows progress and the outcome. Picking a file
 * sets SourcePath. The write command then starts two background workers: one calls the
 * communication service's firmware update and retries while it returns 2, and the other polls
 * update progress into the view model until CurrentlyWriting turns false. When the write worker
 * ends, its completion handler maps the integer result to status text, bar colour and a message,
 * clears the service's busy flags and publishes FirmwareUpdateCompletedEvent.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Data;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.modules.content.ViewModels;

namespace SYRELIX.modules.content.Presenters
{
    public class WriteMemoryViewPresenter : PresenterDisposibleBase<IWriteMemoryView, WriteMemoryViewModel>
    {
        #region Fields

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ILockedContentService _lockedContentService;
        private readonly ICommunicationService _communicationService;
        private readonly IMessageService _messageService;

        private readonly IXmlReaderService _xmlReaderService;

        /// <summary>
        /// _worker runs the update and _progressUpdateWorker polls progress; both are created once
        /// and reused for every write.
        /// </summary>
        private BackgroundWorker _worker;
        private BackgroundWorker _progressUpdateWorker;
        /// <summary>
        /// Colour names for ProgressBarColor: the first for the normal state, the second set on
        /// failed results.
        /// </summary>
        private const string GoodProgress= "LightBlue";
        private const string ErrorProgress= "Red";

        #endregion

        #region Constructors and Destructors

        public WriteMemoryViewPresenter(IWriteMemoryView view, IEventAggregator eventAggregator, ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService,
                                ILockedContentService lockedContentService, IXmlReaderService xmlReaderService, ICommunicationService communicationService, IMessageService messageService) : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => loggerService, () => dialogService, () => localizationService, () => lockedContentService
              , () => xmlReaderService, () => communicationService, () => messageService);

            this._eventAggregator = eventAggregator;
            this._loggerService = loggerService;
            this._localizationService = localizationService;
            this._dialogService = dialogService;
            this._lockedContentService = lockedContentService;
            this._xmlReaderService = xmlReaderService;
            this._communicationService = communicationService;
            this._messageService = messageService;


            _worker = new BackgroundWorker();
            _worker.DoWork += worker_DoWriteToMemory;
            _worker.RunWorkerCompleted += worker_RunWriteToMemoryCompleted;
            _progressUpdateWorker = new BackgroundWorker();
            _progressUpdateWorker.DoWork += _progressUpdateWorker_DoWork;
            _progressUpdateWorker.ProgressChanged += _progressUpdateWorker_ProgressChanged;
            // Required because CheckProgress calls ReportProgress, which throws
            // InvalidOperationException without it.
            _progressUpdateWorker.WorkerReportsProgress = true;

            var selectFileToWriteCommand = new DelegateCommand(ExecuteSelectFileToWriteCommand);
            ViewModel.SelectFileToWriteCommand = selectFileToWriteCommand;

            var writeMemoryCommand = new DelegateCommand(ExecuteWriteMemoryCommand);
            ViewModel.WriteMemoryCommand = writeMemoryCommand;
            this.ViewModel.PropertyChanged += HandlePropertyChanged;
            this.ViewModel.ProgressBarColor = GoodProgress;
            this.ViewModel.WritingProgress = 0;
            this.ViewModel.CurrentlyWriting = false;

            // Pre-fills the path from the communication service, so a write can start without
            // opening the file dialog.
            ViewModel.SourcePath = _communicationService.GetDefaultFWPath();

        }


        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Whenever the view model reports a SourcePath change, including the null set by the
            // write worker after each run, this clears progress, restores the normal colour and
            // empties the status text.
            if (e.PropertyName == "SourcePath")
            {
                ViewModel.WritingProgress = 0;
                this.ViewModel.ProgressBarColor = GoodProgress;
                this.ViewModel.StatusText = "";
            }
        }
        private void ExecuteWriteMemoryCommand()
        {
            // Set before either worker starts: CheckProgress loops only while this is true, so
            // setting it later could end the polling worker at once.
            ViewModel.CurrentlyWriting = true;
            this.ViewModel.ProgressBarColor = GoodProgress;
            this.ViewModel.StatusText = _localizationService.GetResourceString("WriteMemoryViewPresenter.TextBlock.Text.StatusTextProgramming");
            // Both workers must be idle here; RunWorkerAsync on a busy BackgroundWorker throws
            // InvalidOperationException.
            _worker.RunWorkerAsync();
            _progressUpdateWorker.RunWorkerAsync();

        }

        private int UpdateFirmware()
        {
            // At most eight calls when the service keeps returning 2: the first, then seven
            // retries two seconds apart as --timesTried goes 7, 6 … 1 before reaching 0. If the
            // eighth still returns 2, that 2 is returned and reported with its numbered response
            // text.
            const int tries = 8;
            const int invalidResult = 6;
            int timesTried = tries;
            int result = invalidResult;
            try
            {
                // Reading SelectedDevice.Type throws when no device is selected, and the catch
                // below turns that into 4 before the path is checked.
                var deviceType = _communicationService.SelectedDevice.Type;
                if ((ViewModel.SourcePath != null) && (ViewModel.SourcePath != ""))
                {
                    result = _communicationService.UpdateFirmware(ViewModel.SourcePath, "");
                    while (result == 2 && (--timesTried > 0))
                    {
                        Thread.Sleep(2000);
                        result = _communicationService.UpdateFirmware(ViewModel.SourcePath, "");
                    }

                }
                else
                {
                    // 7 marks a missing path; the completion handler then shows the empty-path
                    // message without turning the bar red.
                    return 7; // Return control
                }

            }
            catch (Exception)
            {
                // Any exception from device access or the update call ends here with 4, which
                // falls in the numbered-response range of the completion handler.
                _messageService.ShowInformation("Device has been disconnected. Retrying firmware update. Close Update Comboard Firmware window.", SeverityEnum.Error);
                return 4;
            }
            return result;
        }

        #endregion

        #region Methods

        private void worker_DoWriteToMemory(object sender, DoWorkEventArgs e)
        {
            // Set on the worker thread before the update and cleared only in the completion
            // handler, so it stays true for the whole write.
            _communicationService.FirmwareUpdateInProgress = true;
            e.Result = UpdateFirmware();
            // With the path cleared, starting another write without choosing a file makes
            // UpdateFirmware return 7.
            ViewModel.SourcePath = null;

            // Published twice here, 200 ms apart, from the worker thread; the completion handler
            // publishes it once more after its own delay.
            Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>()
                .Publish(true);
            Thread.Sleep(200);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>()
                .Publish(true);
        }
        private void _progressUpdateWorker_DoWork(object sendre, DoWorkEventArgs e)
        {
            CheckProgress();
        }

        private void CheckProgress()
        {
            while (ViewModel.CurrentlyWriting)
            {
                // Polled every 30 ms and rounded half away from zero, so 42.5 is reported as 43
                // and 42.4 as 42.
                double progress = _communicationService.GetFirmwareUpdateProgress();
                _progressUpdateWorker.ReportProgress((Int32)Math.Round(progress, 0, MidpointRounding.AwayFromZero));
                Thread.Sleep(30);
            }
        }

        private void _progressUpdateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged through the synchronization context captured
            // by RunWorkerAsync, so this runs on the UI thread when the command started the worker
            // there.
            ViewModel.WritingProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs on the UI thread once the write worker ends. If DoWork threw, the result is 4, as
        /// for a failed call.
        /// </summary>
        private void worker_RunWriteToMemoryCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _communicationService.FirmwareUpdateInProgress = false;
            _communicationService.FirmwareUpdateEnabled = false;
            var result = e.Error != null ? 4 : (int)e.Result;
            ViewModel.CurrentlyWriting = false;
            // 0 is success. Results 1 to 5, which include the 2 left after exhausted retries and
            // the 4 from exceptions, show text keyed by the number, e.g.
            // WriteMemoryView.Response.4.Text. 7 shows the empty-path message. Anything else, such
            // as 6 or a negative value, shows the number followed by a generic error text.
            if (result == 0)
            {
                ViewModel.StatusText = _localizationService.GetResourceString("WriteMemoryViewPresenter.TextBlock.Text.StatusTextReady");

            }
            // Handle custom errors
            else if (result > 0 && result < 6)
            {

                ViewModel.ProgressBarColor = ErrorProgress;
                ViewModel.StatusText = _localizationService.GetResourceString("WriteMemoryViewPresenter.TextBlock.Text.StatusTextError");
                _messageService.ShowInformation(_localizationService.GetResourceString("WriteMemoryView.Response." + result + ".Text"), SeverityEnum.Error);

            }
            else if (result == 7) //Control guard - Just close the window and don't alarm the user
            {
                _messageService.ShowInformation(_localizationService.GetResourceString("WriteMemoryViewPresenter.MessageBox.Text.Empty"), SeverityEnum.Error);
                ViewModel.StatusText = "";
            }
            else
            {
                ViewModel.ProgressBarColor = ErrorProgress;
                ViewModel.StatusText = _localizationService.GetResourceString("WriteMemoryViewPresenter.TextBlock.Text.StatusTextError");
                _messageService.ShowInformation(
                    result + " - " + _localizationService.GetResourceString("WriteMemoryViewPresenter.MessageBox.Text.Error"), SeverityEnum.Error);
            }

            // Zeroed for every outcome; a failure colour set above stays until SourcePath changes
            // or another write starts.
            ViewModel.WritingProgress = 0;
            // This handler runs on the UI thread, so the sleep blocks it for two seconds before
            // the last completion event is published.
            Thread.Sleep(2000);
            _eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>()
                .Publish(true);
        }



        private void ExecuteSelectFileToWriteCommand()
        {

            // The filter depends on the device. FriendlyId EVKCommBoard uses the first filter
            // resource, and the same id with a trailing space uses the second. Any other id opens
            // no dialog. With no device selected, a dialog still opens with the same title.
            if (_communicationService.SelectedDevice != null)
            {
                if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard"))
                {
                    var dialogResult = _dialogService.ShowOpenFileDialog(
                    _localizationService.GetResourceString("WriteMemoryViewPresenter.ExecuteSelectFileToWriteCommand.SelectFileToWriteCommandFilter"),
                    _localizationService.GetResourceString("WriteMemoryViewPresenter.GroupBox.Header.SelectFileToWriteCommandTitle"));
                    // In every branch SourcePath changes only when the dialog returns true; cancel
                    // or no result keeps the current path.
                    if (dialogResult.Result.HasValue)
                    {
                        if (dialogResult.Result.Value)
                        {
                            ViewModel.SourcePath = dialogResult.FileName;
                        }
                    }
                }else if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard "))
                {
                    var dialogResult = _dialogService.ShowOpenFileDialog(
                    _localizationService.GetResourceString("WriteMemoryViewPresenter.ExecuteSelectFileToWriteCommand.SelectFileToWriteCommandFilter2"),
                    _localizationService.GetResourceString("WriteMemoryViewPresenter.GroupBox.Header.SelectFileToWriteCommandTitle"));
                    if (dialogResult.Result.HasValue)
                    {
                        if (dialogResult.Result.Value)
                        {
                            ViewModel.SourcePath = dialogResult.FileName;
                        }
                    }
                }
            }
            else
            {
                var dialogResult = _dialogService.ShowOpenFileDialog(
                   _localizationService.GetResourceString(""),
                   _localizationService.GetResourceString("WriteMemoryViewPresenter.GroupBox.Header.SelectFileToWriteCommandTitle"));

                if (dialogResult.Result.HasValue)
                {
                    if (dialogResult.Result.Value)
                    {
                        ViewModel.SourcePath = dialogResult.FileName;
                    }
                }

            }
        }

        protected override void Clean()
        {
            // Detaches the handler added in the constructor, so the view model no longer
            // references this presenter through PropertyChanged.
            this.ViewModel.PropertyChanged -= HandlePropertyChanged;
        }

        #endregion
    }
}
