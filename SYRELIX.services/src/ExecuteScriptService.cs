using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace SYRELIX.services
{
    /// <summary>
    /// ExecuteScriptService class
    /// handles script DoWork executions and publishes the results to listeners
    /// </summary>
    public class ExecuteScriptService : IExecuteScriptService
    {
        /// <summary>
        /// Localization service instance for logging purpose
        /// </summary>
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// CommandInputProcessor service instance
        /// </summary>
        private readonly ICommandInputProcessorService _commandInputProcessorService;
        /// <summary>
        /// A backgroundworker instance for executing all script commands / in another thread
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// A shared message service instance
        /// </summary>
        private readonly IMessageService _messageService;
        /// <summary>
        /// An eventaggregator instance = loosly coupled lib for the EventAggregatorPattern
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// a string variable which caches the currently selected script path
        /// </summary>
        private string _currentPathToScript;

       
        /// <summary>
        /// ExecuteScriptService constructor
        /// </summary>
        /// <param name="localizationService">A LocalizationService instance</param>
        /// <param name="commandInputProcessorService">A CommandInputProcessorService instnace</param>
        /// <param name="dialogService">A DialogService instance</param>
        /// <param name="messageService">A shared MessageService instance</param>
        /// <param name="eventAggregator">A EventAggregator instance</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="localizationService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="commandInputProcessorService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="dialogService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="messageService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="eventAggregator"/> is <see langword="null"/>.
        /// </exception>
        public ExecuteScriptService(ILocalizationService localizationService, ICommandInputProcessorService commandInputProcessorService, IDialogService dialogService, IMessageService messageService, IEventAggregator eventAggregator, ICommunicationService communicationService)
        {
            // All six dependencies are checked, though only four are kept.
            Watcher.AssertNotNull(() => localizationService ,() => commandInputProcessorService, () => dialogService, () => messageService, () => eventAggregator, () => communicationService);   
            _localizationService = localizationService;
            _commandInputProcessorService = commandInputProcessorService;
            _messageService = messageService;
            _eventAggregator = eventAggregator;
        }
   
        /// <summary>
        /// executes a selected script
        /// </summary>
        /// <param name="pathToScript">The selected script</param>
        public void ExecuteScript(string pathToScript)
        {
            //do not execute the script if the path is null or empty
            if(String.IsNullOrEmpty(pathToScript) ||
               !File.Exists(pathToScript))
            {
                // Nothing runs and no event is published, so listeners get neither partial results
                // nor ScriptExecutingFinishedEvent.
                return;
            }
            //cache the path
            _currentPathToScript = pathToScript;

            //Start new backgroundworker
            _backgroundWorker = new BackgroundWorker();
            //do not change order of the following lines

            //add event handler to main doWork load method
            _backgroundWorker.DoWork += BackgroundWorkerDoWorkExecuteScript;
            //add event handler to progress changed load method
            _backgroundWorker.ProgressChanged += BackgroundWorkerProgressChangedExecuteScript;
            //notify backgroundworker on chaning progress
            _backgroundWorker.WorkerReportsProgress = true;
            //add event handeler for executing class
            _backgroundWorker.RunWorkerCompleted += CommandConsoleRunWorkerCompletedExcuteScript;
            //finally run the backgroundworker
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// event handler for backgroundworker
        /// </summary>
        /// <param name="sender">Sender information</param>
        /// <param name="e">Event information</param>
        private void BackgroundWorkerProgressChangedExecuteScript(object sender, ProgressChangedEventArgs e)
        {
            //take userstate to get the result of the command / actual information
            var partialCommandResult = e.UserState as string;     

            // BackgroundWorker raises ProgressChanged on the context that called RunWorkerAsync,
            // so listeners are published to from there rather than from the worker thread.
            if(partialCommandResult != null)
            {
                //publish to the listeners that the result arrived
                _eventAggregator.GetEvent<ScriptPartialResultEvent>().Publish(partialCommandResult);
            }
        }

        /// <summary>
        /// Event handler for execute of scripts
        /// </summary>
        /// <param name="sender">Sender information</param>
        /// <param name="e">Event information</param>
        private void CommandConsoleRunWorkerCompletedExcuteScript(object sender, RunWorkerCompletedEventArgs e)
        {
            //publish that all commands were executed
            _eventAggregator.GetEvent<ScriptExecutingFinishedEvent>().Publish(true);
        }

        /// <summary>
        /// Event handler to publishinh the establish connection event
        /// </summary>
        /// <param name="message">The message to be added to the event </param>
        private void PublishEstablishConnectionEvent(string message)
        {
            var eevent = _eventAggregator.GetEvent<EstablishConnectionEvent>();
            // Publish only when the aggregator returned an event instance.
            if (eevent != null)
            {
                eevent.Publish(message);
            }
        }

        /// <summary>
        /// Event handler for the DoWork event of the backgroundworker instance
        /// </summary>
        /// <param name="sender">Sender information</param>
        /// <param name="e">Event information</param>
        private void BackgroundWorkerDoWorkExecuteScript(object sender, DoWorkEventArgs e)
        {
            //split the file string in smaller blocks on CR LF, LF or CR line breaks
            //this ensures that the following method works independend of the underlying OS
            //split functionality
            var commandsToExecute = ReadFile(_currentPathToScript).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            //process one command after the other
            var commandCount = commandsToExecute.Count();
            // Split always yields at least one entry, so commandCount is never zero. An empty or
            // missing file gives one empty entry. Example: three lines report 33, 66, then 100
            // percent.
            var progressCommandCounter = 0;
            // Only line breaks (CR LF, LF or CR) separate entries. A trailing newline adds a final empty
            // entry, which still counts toward progress and is reported as an empty string.
            foreach (var command in commandsToExecute)
            {
                progressCommandCounter++;
                //calculate progress in percent
                int progress = ((int)(((float) progressCommandCounter/ (float)commandCount)*100f));
                try
                {
                    //put the command in UserState object to access it on the changed event handler
                    var partialCommandResult = ExecuteSingleCommand(command);
                    // ReportProgress requires WorkerReportsProgress, which ExecuteScript sets
                    // before starting the worker.
                    _backgroundWorker.ReportProgress(progress, partialCommandResult);
                }
                catch(Exception ex)
                {
                    // A failing line is reported with its text and the exception message, and the
                    // loop continues with the next line.
                    _backgroundWorker.ReportProgress(progress, command + Environment.NewLine + ex.Message);
                }

            }
        }

        /// <summary>
        /// Method for executing a single command
        /// </summary>
        /// <param name="command">Command information</param>
        /// <returns>
        /// A string in the script output format for logging purpose
        /// </returns>
        public string ExecuteSingleCommand(string command)
        {
            // A null or empty line returns an empty string and is never sent to the device.
            if(String.IsNullOrEmpty(command))
            {
                return "";
            }
            // Trim runs after the empty check, so a whitespace-only line reaches the processor as
            // an empty command.
            command = command.Trim();
            //execute command input processor
            var result = _commandInputProcessorService.ProcessSingleCommand(command);
            if(!String.IsNullOrWhiteSpace(result) && result.ToCharArray()[0] == 6)
            {
                result = result.Substring(1);
                result = result.Insert(0, "<ACK>");
            }
            else if (!String.IsNullOrWhiteSpace(result) && result.ToCharArray()[0] == 21)
            {
                result = result.Substring(1);
                result = result.Insert(0, "<NACK>");
            }
            else if (String.IsNullOrWhiteSpace(result))
            {
                //response was empty / no response
                var chipResponse = new ResponseInformation();
                // An empty or whitespace result is also reported through the message service. The
                // returned text still holds the command with an empty result line.
                chipResponse.ErrorMessage = _localizationService.GetResourceString("CommandConsoleViewPresenter.ExecuteSingleCommand.EmptyChipResponse");
                chipResponse.MessageSource = "ExecuteSingleCommand";
                chipResponse.ErrorSeverity = SeverityEnum.Severity1;

                _messageService.ProcessResponse(chipResponse);
            }

            // on error: command may be empty
            return command + "\r\n" + result + "\r\n";
        }

        /// <summary>
        /// Method to read the selected script file
        /// </summary>
        /// <param name="sFilename">filename of the file</param>
        /// <returns>
        /// A string of the inputfile
        /// </returns>
        private string ReadFile(string sFilename)
        {
            string strSource = "";
            // A missing file gives an empty string, not an exception.
            if (File.Exists(sFilename))
            {
                // Encoding.Default is the machine's ANSI code page, so non-ASCII characters in a
                // script depend on system settings.
                StreamReader sr = new StreamReader(sFilename, Encoding.Default);
                strSource = sr.ReadToEnd();
                sr.Close();
            }

            return strSource;
        }

    }

}
