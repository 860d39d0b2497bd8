using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the state of the comboard firmware update window: the chosen file, the progress and the
    /// status text.
    /// </summary>
    public class WriteMemoryViewModel : ViewModelBase
    {
        #region fields
        private ICommand _selectFileToWriteCommand;
        private ICommand _writeMemoryCommand;
        private string _sourcePath;
        private string _statusText;
        private string _progressBarColor;
        private int _writingProgress;
        private bool _currentlyWriting;
        #endregion fields

        #region properties
        /// <summary>
        /// Opens a file dialog to choose the firmware file.
        /// </summary>
        public ICommand SelectFileToWriteCommand
        {
            get { return _selectFileToWriteCommand; }
            set
            {
                _selectFileToWriteCommand = value;
                RaisePropertyChanged(() => SelectFileToWriteCommand);
            }
        }

        /// <summary>
        /// Starts writing the chosen firmware file.
        /// </summary>
        public ICommand WriteMemoryCommand
        {
            get { return _writeMemoryCommand; }
            set
            {
                _writeMemoryCommand = value;
                RaisePropertyChanged(() => WriteMemoryCommand);
            }
        }

        /// <summary>
        /// Path of the firmware file. Each change clears the progress and status of the last run.
        /// </summary>
        public string SourcePath
        {
            get { return _sourcePath; }
            set
            {
                _sourcePath = value;
                RaisePropertyChanged(() => SourcePath);
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// Name of the progress bar colour: "LightBlue" while all is well, "Red" after an error.
        /// </summary>
        public string ProgressBarColor
        {
            get { return _progressBarColor; }
            set
            {
                _progressBarColor = value;
                RaisePropertyChanged(() => ProgressBarColor);
            }
        }

        /// <summary>
        /// Progress of the write in percent.
        /// </summary>
        public int WritingProgress
        {
            get { return _writingProgress; }
            set
            {
                _writingProgress = value;
                RaisePropertyChanged(() => WritingProgress);
            }
        }

        /// <summary>
        /// True while the firmware is being written; the progress is polled only while it is set.
        /// </summary>
        public bool CurrentlyWriting
        {
            get { return _currentlyWriting; }
            set
            {
                _currentlyWriting = value;
                RaisePropertyChanged(() => CurrentlyWriting);
            }
        }
        #endregion properties
    }
}
