using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the licence text and the acceptance state of the licence information dialog.
    /// </summary>
    public class LicenseInformationViewModel : ViewModelBase
    {
        #region fields
        private ICommand _closeLicenseInformationCommand;
        private bool _dialogReturnValue;
        private bool _showLicenseAcceptance;
        private string _licenseText;
        #endregion fields

        #region properties
        /// <summary>
        /// Takes the dialog window as parameter, stores the acceptance and closes it.
        /// </summary>
        public ICommand CloseLicenseInformationCommand
        {
            get { return _closeLicenseInformationCommand; }
            set
            {
                _closeLicenseInformationCommand = value;
                RaisePropertyChanged(() => CloseLicenseInformationCommand);
            }
        }

        /// <summary>
        /// True when the licence is accepted. The dialog service reads this property by name as the
        /// result of the dialog.
        /// </summary>
        public bool DialogReturnValue
        {
            get { return _dialogReturnValue; }
            set
            {
                _dialogReturnValue = value;
                RaisePropertyChanged(() => DialogReturnValue);
            }
        }

        /// <summary>
        /// True while the licence has not been accepted, so the acceptance controls are shown.
        /// </summary>
        public bool ShowLicenseAcceptance
        {
            get { return _showLicenseAcceptance; }
            set
            {
                _showLicenseAcceptance = value;
                RaisePropertyChanged(() => ShowLicenseAcceptance);
            }
        }

        /// <summary>
        /// The licence agreement text.
        /// </summary>
        public string LicenseText
        {
            get { return _licenseText; }
            set
            {
                _licenseText = value;
                RaisePropertyChanged(() => LicenseText);
            }
        }
        #endregion properties
    }
}
