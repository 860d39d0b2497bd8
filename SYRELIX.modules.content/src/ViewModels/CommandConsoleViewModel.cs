using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the command line, the script path and the output text of the command console.
    /// </summary>
    public class CommandConsoleViewModel : ViewModelBase
    {
        #region fields
        private ICommand _executeSingleCommand;
        private ICommand _executeScriptCommand;
        private ICommand _openScriptCommand;
        private ICommand _singleCommandUpKey;
        private bool _executeSingleCommandButtonEnabled;
        private bool _enableExecuteScriptButton;
        private string _singleCommand = "";
        private string _scriptSourcePath;
        private string _outputString = "";
        #endregion fields

        #region properties
        /// <summary>
        /// Runs the command typed in SingleCommand.
        /// </summary>
        public ICommand ExecuteSingleCommand
        {
            get { return _executeSingleCommand; }
            set
            {
                _executeSingleCommand = value;
                RaisePropertyChanged(() => ExecuteSingleCommand);
            }
        }

        /// <summary>
        /// Runs the script file at ScriptSourcePath.
        /// </summary>
        public ICommand ExecuteScriptCommand
        {
            get { return _executeScriptCommand; }
            set
            {
                _executeScriptCommand = value;
                RaisePropertyChanged(() => ExecuteScriptCommand);
            }
        }

        /// <summary>
        /// Opens a file dialog to choose the script file.
        /// </summary>
        public ICommand OpenScriptCommand
        {
            get { return _openScriptCommand; }
            set
            {
                _openScriptCommand = value;
                RaisePropertyChanged(() => OpenScriptCommand);
            }
        }

        /// <summary>
        /// Recalls the previous command of the history.
        /// </summary>
        public ICommand SingleCommandUpKey
        {
            get { return _singleCommandUpKey; }
            set
            {
                _singleCommandUpKey = value;
                RaisePropertyChanged(() => SingleCommandUpKey);
            }
        }

        public bool ExecuteSingleCommandButtonEnabled
        {
            get { return _executeSingleCommandButtonEnabled; }
            set
            {
                _executeSingleCommandButtonEnabled = value;
                RaisePropertyChanged(() => ExecuteSingleCommandButtonEnabled);
            }
        }

        public bool EnableExecuteScriptButton
        {
            get { return _enableExecuteScriptButton; }
            set
            {
                _enableExecuteScriptButton = value;
                RaisePropertyChanged(() => EnableExecuteScriptButton);
            }
        }

        /// <summary>
        /// The command being typed.
        /// </summary>
        public string SingleCommand
        {
            get { return _singleCommand; }
            set
            {
                _singleCommand = value;
                RaisePropertyChanged(() => SingleCommand);
            }
        }

        /// <summary>
        /// Path of the script file; the presenter stores each change in the user settings.
        /// </summary>
        public string ScriptSourcePath
        {
            get { return _scriptSourcePath; }
            set
            {
                _scriptSourcePath = value;
                RaisePropertyChanged(() => ScriptSourcePath);
            }
        }

        /// <summary>
        /// Everything the commands and scripts have written so far.
        /// </summary>
        public string OutputString
        {
            get { return _outputString; }
            set
            {
                _outputString = value;
                RaisePropertyChanged(() => OutputString);
            }
        }
        #endregion properties
    }
}
