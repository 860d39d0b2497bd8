/*
 * Shows the license text and decides whether the user still has to accept it. It compares the
 * license hash stored by the license service with a freshly generated one, and a match counts as
 * already accepted, which hides the acceptance controls. Closing the dialog saves the view model's
 * acceptance value through the service, then closes the passed window.
 */
using System;
using System.Windows;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.modules.content.Properties;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Presenter for the LicenseInformationView
    /// </summary>
    public class LicenseInformationViewPresenter : PresenterDisposibleBase<ILicenseInformationView, ViewModels.LicenseInformationViewModel>
    {
        private readonly ILicenseValidationService _licenseValidationService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="licenseValidationService">License validation service</param>
        public LicenseInformationViewPresenter(ILicenseInformationView view, IEventAggregator eventAggregator, ILicenseValidationService licenseValidationService) : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => licenseValidationService);
            _licenseValidationService = licenseValidationService;

            ViewModel.CloseLicenseInformationCommand = new DelegateCommand<Window>(SetAgreement);

            InitLicenseAgreement();
        }

        private void InitLicenseAgreement()
        {
            var savedLicenseHash = _licenseValidationService.GetCurrentLicenseHash();
            var licenseHash = _licenseValidationService.GenerateLicenseHash();

            // Equal hashes mean the license was accepted before; any difference, such as no stored
            // hash, requires acceptance again.
            ViewModel.DialogReturnValue = licenseHash.Equals(savedLicenseHash);
            ViewModel.ShowLicenseAcceptance = !ViewModel.DialogReturnValue;

            ViewModel.LicenseText = Resources.LicenseText2550;
        }

        private void SetAgreement(Window win)
        {
            // Stores whatever acceptance value the view model holds at close time, then closes the
            // window passed as the command parameter.
            _licenseValidationService.SetLicense(ViewModel.DialogReturnValue);
            win.Close();
        }

        protected override void Clean()
        {
            // nothing to do
        }
    }
}
