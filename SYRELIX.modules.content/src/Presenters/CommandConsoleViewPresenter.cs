/*
 * Backs the command console view: it runs a script file or single typed commands through the
 * script service and appends their output to the view model's OutputString. A busy flag is set by
 * BlockExecuteScriptEvent and cleared by ScriptExecutingFinishedEvent, and it gates whether the
 * three commands can execute. The communication-state reading flags decide whether the execute
 * buttons are enabled. Single commands run on a fresh BackgroundWorker; a command starting with
 * ORS also starts a second worker that keeps polling responses until ORSX or an error reply clears
 * a shared flag. Typed commands go into a history of up to 20 entries, newest first, that the Up
 * key cycles through, and the script path and history are kept in the manager's settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Events;
using SYRELIX.services.EventArgs;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    public class CommandConsoleViewPresenter : PresenterDisposibleBase<ICommandConsoleView, ViewModels.CommandConsoleViewModel>
    {
        private readonly ILocalizationService _localizationService;
        private readonly IDialogService _dialogService;

        private readonly DelegateCommand _delegateOpenScriptCommand;
        private readonly DelegateCommand _delegateExecuteScriptCommand;
        private readonly DelegateCommand _delegateExecuteSingleCommand;
        private readonly DelegateCommand _delegateSingleCommandUpKey;
        private BackgroundWorker _backgroundWorker;

        private readonly IEventAggregator _eventAggregator;
        
        private readonly IZEvkitComm _zEvkitComm;
        private readonly ICommunicationState _communicationState;
        private readonly ICommunicationService _communicationService;
        private readonly IExecuteScriptService _executeScriptService;
        
        private readonly IManager _manager;
        /// <summary>
        /// True from a BlockExecuteScriptEvent until ScriptExecutingFinishedEvent; while set,
        /// FunctionExecutable and CanExecuteScriptCommand return false, so the open, execute-script
        /// and single-command actions are disabled.
        /// </summary>
        private bool _isScriptBusy;
        
        /// <summary>
        /// Newest command at index 0, capped at 20 entries by UpdateHistoryCommands; replaced in
        /// the constructor by the list held in the session settings.
        /// </summary>
        private List<string> _historyCommands = new List<string>();
        /// <summary>
        /// Index of the entry the next Up key press shows; UpdateHistoryCommands resets it to 0
        /// after every executed command.
        /// </summary>
        private int _currentHistoryCommand;

        private BackgroundWorker _backgroundWorkerContinuousReading;
        /// <summary>
        /// Loop condition of the continuous-reading worker; it is set and cleared from the
        /// single-command worker and cleared by the reading loop itself on an error reply.
        /// </summary>
        private Boolean continuousReading;

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandConsoleViewPresenter(ICommandConsoleView view, 
                                           ILocalizationService localizationService, 
                                           services.Interfaces.ICommunicationService communicationService, 
                                           IEventAggregator eventAggregator,
                                           IDialogService dialogService, 
                                           services.Interfaces.IMessageService messageService,
                                           IZEvkitComm zEvkitComm,
                                           ICommunicationState communicationState,
                                           IManager manager,
                                           IExecuteScriptService executeScriptService)
            : base(view)
        {
            Watcher.AssertNotNull(() => localizationService, 
                                  () => communicationService, 
                                  () => eventAggregator, 
                                  () => messageService, 
                                  () => dialogService,
                                  () => zEvkitComm,
                                  () => communicationState,
                                  () => manager,
                                  () => executeScriptService);

            _eventAggregator = eventAggregator;
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorkerContinuousReading = new BackgroundWorker();
            _backgroundWorkerContinuousReading.DoWork += BackgroundWorkerDoContinuousReading;
            _backgroundWorkerContinuousReading.RunWorkerCompleted += BackgroundWorkerDoContinuousReadingCompleted;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _zEvkitComm = zEvkitComm;
            _communicationState = communicationState;
            _communicationService = communicationService;
            _manager = manager;
            _executeScriptService = executeScriptService;
            continuousReading = false;

            _delegateExecuteSingleCommand = new DelegateCommand(ExecuteSingleCommand, FunctionExecutable);
            ViewModel.ExecuteSingleCommand = _delegateExecuteSingleCommand;
            
            _delegateExecuteScriptCommand = new DelegateCommand(ExecuteScriptCommand, CanExecuteScriptCommand);
            ViewModel.ExecuteScriptCommand = _delegateExecuteScriptCommand;

            _delegateOpenScriptCommand = new DelegateCommand(OpenScriptCommand, FunctionExecutable);
            ViewModel.OpenScriptCommand = _delegateOpenScriptCommand;

            _delegateSingleCommandUpKey = new DelegateCommand(ExecuteSingleCommandUpKey);
            ViewModel.SingleCommandUpKey = _delegateSingleCommandUpKey;
            

            // Restore last configuration values
            restoreLastConfigurationValues();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
            _eventAggregator.GetEvent<ScriptPartialResultEvent>().Subscribe(ReceiveScriptPartialResult);
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(HandleButtonAccessability);
            _eventAggregator.GetEvent<ScriptExecutingFinishedEvent>().Subscribe(ScriptFinished);
            _eventAggregator.GetEvent<BlockExecuteScriptEvent>().Subscribe(BlockExecuteScript);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);

            // Announces the command console as the active content region; only the view name is
            // meaningful here, and the other arguments are passed as -1, 0 or empty.
            _eventAggregator.GetEvent<ContentRegionChangeEvent>().Publish(new ContentRegionChangeEventArgs(-1, 0, -1, 0, "", -1, -1, "CommandConsole", -1));

            // The HandleCommunicationBusyEvent call on the last line sets this same flag again
            // from the reading state, so its result is the value that remains.
            if (communicationService.IsAnyDeviceSelected())
            {
                ViewModel.ExecuteSingleCommandButtonEnabled = true;
            }
            HandleCommunicationBusyEvent("");
        }

        /// <summary>
        /// Handling Communication busy Event
        /// </summary>
        private void HandleCommunicationBusyEvent(string nothing)
        {
            // Both buttons are enabled only when all three reading-finished flags are true; the
            // string argument is ignored, which is why the constructor can call this with "".
            if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished && _communicationState.ReadingInCMDModeTabFinished)
            {
                ViewModel.EnableExecuteScriptButton = true;
                ViewModel.ExecuteSingleCommandButtonEnabled = true;
            }
            else
            {
                ViewModel.EnableExecuteScriptButton = false;
                ViewModel.ExecuteSingleCommandButtonEnabled = false;
            }
        }

        /// <summary>
        /// Handling Script Execution block Event from Communication Status View
        /// </summary>
        private void BlockExecuteScript(bool obj)
        {
            // Marks a script as running; nothing re-queries the commands here, so bound buttons
            // refresh on the next RaiseCanExecuteChanged.
            _isScriptBusy = true;
        }

        /// <summary>
        /// Event handler for the execute script finished event
        /// </summary>
        private void ScriptFinished(bool obj)
        {
            // Clearing the flag alone does not update bound buttons; the RaiseCanExecuteChanged
            // calls below make WPF re-query CanExecute so they enable again.
            _isScriptBusy = false;

            //every command should be able to get executed after finish, I think this is the best position to set busy variable false
            _delegateExecuteScriptCommand.RaiseCanExecuteChanged();
            _delegateExecuteSingleCommand.RaiseCanExecuteChanged();
            _delegateOpenScriptCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Handling script partial result event
        /// </summary>
        /// <param name="obj">Result message from script execution service</param>
        private void ReceiveScriptPartialResult(string obj)
        {
            ViewModel.OutputString += obj;
        }

        private void HandleButtonAccessability(bool obj)
        {
            ViewModel.ExecuteSingleCommandButtonEnabled = obj;
        }

        private void CommandConsoleRunWorkerCompletedExcuteScript(object sender, RunWorkerCompletedEventArgs e)
        {
            _delegateExecuteScriptCommand.RaiseCanExecuteChanged();
            _delegateExecuteSingleCommand.RaiseCanExecuteChanged();
            _delegateOpenScriptCommand.RaiseCanExecuteChanged();
        }

        private void BackgroundWorkerProgressChangedExecuteScript(object sender, ProgressChangedEventArgs e)
        {
            string message = e.UserState as string;
            if (message != null)
            {
                ViewModel.OutputString += message;
            }
        }

        /// <summary>
        /// Viewmodel propertychanged event
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any view-model property change re-queries all three commands, so
            // CanExecuteScriptCommand re-checks on disk whether the script file exists each time.
            _delegateExecuteScriptCommand.RaiseCanExecuteChanged();
            _delegateExecuteSingleCommand.RaiseCanExecuteChanged();
            _delegateOpenScriptCommand.RaiseCanExecuteChanged();

            if (e.PropertyName == "ScriptSourcePath")
            {
                // Persists the path as it changes, including typed edits, so
                // restoreLastConfigurationValues finds it on the next start.
                _manager.Settings.UserSettings.CommandConsolePresenter_ScriptSourcePath = ViewModel.ScriptSourcePath;
            }
        }

        /// <summary>
        /// Restore last configuration values
        /// </summary>
        private void restoreLastConfigurationValues()
        {
            ViewModel.ScriptSourcePath = _manager.Settings.UserSettings.CommandConsolePresenter_ScriptSourcePath;

            _historyCommands = _manager.Settings.SessionSettings.CommandConsolePresenter_historyCommands;
        }
        #region Methods

        private bool FunctionExecutable()
        {
            return !_isScriptBusy;
        }

        /// <summary>
        /// Open and load a script file
        /// </summary>
        private void OpenScriptCommand()
        {
            if (FunctionExecutable())
            {
                var result = _dialogService.ShowOpenFileDialog(_localizationService.GetResourceString("CommandConsoleView.GroupBox.Header.OpenFileDialogFilter"),
                    _localizationService.GetResourceString("CommandConsoleView.GroupBox.Header.OpenFileDialogTitle"),
                                                                OpenFileMode.Default);
                // Result is a nullable bool; only a confirmed dialog (true) changes the path,
                // while a cancelled or closed dialog (false or null) keeps the previous one.
                if (result.Result != null)
                    if (result.Result.Value)
                    {
                        ViewModel.ScriptSourcePath = result.FileName;
                        _manager.Settings.UserSettings.CommandConsolePresenter_ScriptSourcePath = ViewModel.ScriptSourcePath;
                    }
            }
        }

        /// <summary>
        /// Returns false for a null or empty path, while a script is busy, or when no file exists
        /// at the path; the null test comes first so FileInfo is never built from null.
        /// </summary>
        private bool CanExecuteScriptCommand()
        {
            if (ViewModel.ScriptSourcePath == null)
            {
                return false;
            }

            if (_isScriptBusy)
            {
                return false;
            }

            return !string.IsNullOrEmpty(ViewModel.ScriptSourcePath) &&
                   new FileInfo(ViewModel.ScriptSourcePath).Exists;
        }

        /// <summary>
        /// Execute a script file
        /// </summary>
        private void ExecuteScriptCommand()
        {
            // Checked again because the method can be invoked while the command's CanExecute state
            // is stale.
            if (CanExecuteScriptCommand())
            {
                _communicationState.ReadingInCMDModeTabFinished = false;
                // Published synchronously to subscribers on this thread, which includes this
                // presenter's BlockExecuteScript, so the busy flag is set before the script
                // starts.
                _eventAggregator.GetEvent<BlockExecuteScriptEvent>().Publish(true);
                _communicationState.ReadingInCMDModeTabFinished = true;
                // Runs the lines one by one; their results come back as ScriptPartialResultEvent
                // and the end as ScriptExecutingFinishedEvent, which unblocks the console.
                _executeScriptService.ExecuteScript(ViewModel.ScriptSourcePath);
            }
        }

        private void PublishEstablishConnectionEvent(string message)
        {
            var establishConnectionEvent = _eventAggregator.GetEvent<EstablishConnectionEvent>();
            establishConnectionEvent?.Publish(message);
        }

        private void BackgroundWorkerDoWorkExecuteScript(object sender, DoWorkEventArgs e)
        {
        }

        private void ExecuteSingleCommand()
        {
            // A new worker is created per command, so each run gets exactly one DoWork and one
            // completion handler attached.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorkerDoWorkExecuteCommand;
            _backgroundWorker.RunWorkerCompleted += CommandConsoleRunWorkerCompletedExcuteScriptExecuteCommand;
            

            // The history is updated before the worker starts, so the typed command is recorded
            // even when the busy check below stops it from running.
            UpdateHistoryCommands();
            // Marks the console tab as reading;
            // CommandConsoleRunWorkerCompletedExcuteScriptExecuteCommand sets it back to true once
            // the worker finishes.
            _communicationState.ReadingInCMDModeTabFinished = false;

            if (FunctionExecutable())
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        private void CommandConsoleRunWorkerCompletedExcuteScriptExecuteCommand(object sender, RunWorkerCompletedEventArgs e)
        {
            bool success = (bool)e.Result;

            _delegateOpenScriptCommand.RaiseCanExecuteChanged();
            _delegateExecuteSingleCommand.RaiseCanExecuteChanged();

            // Restores the flag cleared in ExecuteSingleCommand, which
            // HandleCommunicationBusyEvent requires to be true before the buttons enable.
            _communicationState.ReadingInCMDModeTabFinished = true;
        }

        private void BackgroundWorkerDoWorkExecuteCommand(object sender, DoWorkEventArgs e)
        {
            // Read once up front, because the view model's SingleCommand is cleared at the end of
            // this method.
            string singleCommand = ViewModel.SingleCommand;
            // Sends the command to the chip and shows it with the chip's response.
            ViewModel.OutputString += _executeScriptService.ExecuteSingleCommand(singleCommand);
            // Checked case-insensitively. ORSX is tested inside ORS because every ORSX command
            // also starts with ORS; for example "orsx" stops continuous reading, while "ors1"
            // starts it.
            if (singleCommand.ToUpper().StartsWith("ORS"))
            {
                if (singleCommand.ToUpper().StartsWith("ORSX"))
                {
                    continuousReading = false;
                }
                else
                {
                    // The worker's handlers are attached once in the constructor; a worker that is
                    // still running is not started again.
                    if (!_backgroundWorkerContinuousReading.IsBusy)
                    {
                        _backgroundWorkerContinuousReading.RunWorkerAsync();
                    }
                    continuousReading = true;
                }
                // ORS commands report false and all other commands report true through e.Result,
                // which the completion handler casts to bool.
                e.Result = false;
            }
            else
            {
                e.Result = true;
            }
            // Clears the input line so the next command starts empty; the text stays available
            // through the history.
            ViewModel.SingleCommand = "";
        }

        private void BackgroundWorkerDoContinuousReading(object sender, DoWorkEventArgs e)
        {
            string text = "";

            // Polls one response at a time until the flag is cleared, either by an ORSX command or
            // by a response containing ERROR in any letter case; an error response is not
            // appended.
            while (continuousReading)
            {
                text = _communicationService.GetResponseOfSingleCommand(true);
                if (text.ToUpper().Contains("ERROR"))
                {
                    continuousReading = false;
                }
                else
                {
                    ViewModel.OutputString += text;
                }
            }
        }

        private void BackgroundWorkerDoContinuousReadingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string text = "";
            do
            {
                if (text.ToUpper().Contains("ERROR") || text == "")
                {
                    break;
                }
                ViewModel.OutputString += text;

            } while (!text.ToUpper().Contains("ERROR") || text == "");
        }

        private void UpdateHistoryCommands()
        {
            // Null and empty commands skip the history update but still reset the Up-key position
            // to 0.
            if (ViewModel.SingleCommand != "" && ViewModel.SingleCommand != null)
            {
                // Repeating the most recent command adds no duplicate; for example, running "ABC"
                // twice in a row leaves one "ABC" at index 0.
                if (_historyCommands.Count > 0 && ViewModel.SingleCommand == _historyCommands[0])
                {
                    _currentHistoryCommand = 0;
                    return;
                }
                // With 20 entries the oldest, at index 19, is dropped before inserting at 0, so
                // the count stays at 20.
                if (_historyCommands.Count >= 20)
                {
                    _historyCommands.RemoveAt(19);
                }
                _historyCommands.Insert(0, ViewModel.SingleCommand);
                // Written back to the session settings so the history is restored when the
                // presenter is next created.
                _manager.Settings.SessionSettings.CommandConsolePresenter_historyCommands = _historyCommands;
            }
            _currentHistoryCommand = 0;
        }

        private void ExecuteSingleCommandUpKey()
        {
            // Steps from newest to oldest and then wraps around: with three entries, successive
            // presses show entries 0, 1, 2, then 0 again, with the index set to 1 so the next
            // press shows 1.
            if (_historyCommands.Count > 0)
            {
                if (_currentHistoryCommand < _historyCommands.Count)
                {
                    ViewModel.SingleCommand = _historyCommands[_currentHistoryCommand];
                    _currentHistoryCommand++;
                }
                else
                {
                    ViewModel.SingleCommand = _historyCommands[0];
                    _currentHistoryCommand = 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Detaches all five event-aggregator subscriptions and the view-model handler made in the
        /// constructor, so the presenter stops receiving events once it is cleaned up.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<ScriptPartialResultEvent>().Unsubscribe(ReceiveScriptPartialResult);
            _eventAggregator.GetEvent<BlockExecuteScriptEvent>().Unsubscribe(BlockExecuteScript);
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Unsubscribe(HandleButtonAccessability);
            _eventAggregator.GetEvent<ScriptExecutingFinishedEvent>().Unsubscribe(ScriptFinished);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
        }
    }
}
