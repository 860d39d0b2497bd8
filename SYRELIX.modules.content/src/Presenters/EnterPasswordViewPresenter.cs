/*
 * Lets the user type a password and submit it to unlock locked content. The constructor wires two
 * view-model commands. The password-changed command copies the PasswordBox text into a private
 * field on every change. The verify command closes the dialog window, passes that stored text to
 * the locked-content service and reports the outcome in a localized message box. The stored
 * password is the only state the two commands share, so verification uses whatever the last change
 * delivered.
 */
using System.Windows;
using System.Windows.Controls;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.modules.content.ViewModels;

namespace SYRELIX.modules.content.Presenters
{
    public class EnterPasswordViewPresenter : PresenterDisposibleBase<IEnterPasswordView, EnterPasswordViewModel>
    {
        #region Fields

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly IManager _manager;
        private readonly ILockedContentService _lockedContentService;

        #endregion

        #region Constructors and Destructors

        public EnterPasswordViewPresenter(
            IEnterPasswordView view, IEventAggregator eventAggregator, ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService, IManager manager, 
            ILockedContentService lockedContentService) : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => loggerService, () => dialogService, () => localizationService, () => manager, () => lockedContentService);

            this._eventAggregator = eventAggregator;
            this._loggerService = loggerService;
            this._localizationService = localizationService;
            this._dialogService = dialogService;
            this._manager = manager;
            this._lockedContentService = lockedContentService;

            // Starts non-null so Unlock never receives null when verify runs before any change has
            // been reported.
            password = "";

            // Both commands take an object parameter: verify casts it to the dialog Window and
            // password-changed casts it to the PasswordBox.
            DelegateCommand<object> verifyPasswordCommand = new DelegateCommand<object>(VerifyPasswordCommand);
            ViewModel.VerifyPasswordCommand = verifyPasswordCommand;

            DelegateCommand<object> passwordChangedCommand = new DelegateCommand<object>(PasswordChangedCommand);
            ViewModel.PasswordChangedCommand = passwordChangedCommand;
        }

        #endregion


        private void VerifyPasswordCommand(object obj)
        {
            var window = obj as Window;

            // The dialog is closed before the check, so it is already gone when either result
            // message box appears.
            window.Close();
            if(_lockedContentService.Unlock(password))
            {
                // Only a successful unlock is logged; a wrong password shows the incorrect message
                // and writes nothing to the log.
                _loggerService.LogData("Authorized Mode enabled");
                _dialogService.ShowMessageBox(_localizationService.GetResourceString("EnterPasswordView.PasswordCorrect"),
                            _localizationService.GetResourceString("EnterPasswordView.PasswordCheck"), DialogMessageBoxButton.OK);
            }
            else
            {
                _dialogService.ShowMessageBox(_localizationService.GetResourceString("EnterPasswordView.PasswordIncorrect"),
                            _localizationService.GetResourceString("EnterPasswordView.PasswordCheck"), DialogMessageBoxButton.OK);
            }
            
        }

        private string password;

        private void PasswordChangedCommand(object obj)
        {
            var passwordBox = obj as PasswordBox;
            // Overwrites the stored value each time, so it always holds the box's latest text.
            password = passwordBox.Password;
        }



        protected override void Clean()
        {
        }
    }
}
