using System;
using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the details of an available program update, as shown by the update dialog.
    /// </summary>
    public class UpdateDialogViewModel : ViewModelBase
    {
        #region fields
        private ICommand _acceptUpdateCommand;
        private ICommand _cancelUpdateCommand;
        private ICommand _ignoreUpdateCommand;
        private string _currentVersion;
        private string _newVersion;
        private int _updateId;
        private DateTime _releaseDate;
        private string _updateSourceUrl;
        private string _additionalInformation;
        #endregion fields

        #region properties
        /// <summary>
        /// Opens the update source and announces that the program is being updated.
        /// </summary>
        public ICommand AcceptUpdateCommand
        {
            get { return _acceptUpdateCommand; }
            set
            {
                _acceptUpdateCommand = value;
                RaisePropertyChanged(() => AcceptUpdateCommand);
            }
        }

        /// <summary>
        /// Takes the dialog window as parameter and closes it without updating.
        /// </summary>
        public ICommand CancelUpdateCommand
        {
            get { return _cancelUpdateCommand; }
            set
            {
                _cancelUpdateCommand = value;
                RaisePropertyChanged(() => CancelUpdateCommand);
            }
        }

        /// <summary>
        /// Takes the dialog window as parameter, black-lists the offered version and closes it.
        /// </summary>
        public ICommand IgnoreUpdateCommand
        {
            get { return _ignoreUpdateCommand; }
            set
            {
                _ignoreUpdateCommand = value;
                RaisePropertyChanged(() => IgnoreUpdateCommand);
            }
        }

        /// <summary>
        /// Version of the running program.
        /// </summary>
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set
            {
                _currentVersion = value;
                RaisePropertyChanged(() => CurrentVersion);
            }
        }

        /// <summary>
        /// Version offered by the update.
        /// </summary>
        public string NewVersion
        {
            get { return _newVersion; }
            set
            {
                _newVersion = value;
                RaisePropertyChanged(() => NewVersion);
            }
        }

        public int UpdateId
        {
            get { return _updateId; }
            set
            {
                _updateId = value;
                RaisePropertyChanged(() => UpdateId);
            }
        }

        public DateTime ReleaseDate
        {
            get { return _releaseDate; }
            set
            {
                _releaseDate = value;
                RaisePropertyChanged(() => ReleaseDate);
            }
        }

        /// <summary>
        /// Address the update is downloaded from.
        /// </summary>
        public string UpdateSourceUrl
        {
            get { return _updateSourceUrl; }
            set
            {
                _updateSourceUrl = value;
                RaisePropertyChanged(() => UpdateSourceUrl);
            }
        }

        /// <summary>
        /// Release notes, one line per entry; the presenter appends to it.
        /// </summary>
        public string AdditionalInformation
        {
            get { return _additionalInformation; }
            set
            {
                _additionalInformation = value;
                RaisePropertyChanged(() => AdditionalInformation);
            }
        }
        #endregion properties
    }
}
