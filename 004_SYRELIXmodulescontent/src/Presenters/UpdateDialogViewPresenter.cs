using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Reflection;
using SYRELIX.infrastructure;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Events;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Shows the details of an available update and, on accept, opens its source in the default
    /// browser.
    /// </summary>
    public class UpdateDialogViewPresenter : PresenterDisposibleBase<IUpdateDialogView, UpdateDialogViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private UpdateInfo _updateInfo;

        public UpdateDialogViewPresenter(IUpdateDialogView view, IEventAggregator eventAggregator, IUpdateService updateService) 
            : base(view)
        {
            Watcher.AssertNotNull(
                () => eventAggregator,
                () => updateService);

            _eventAggregator = eventAggregator;

            var closeWindowCommand = new DelegateCommand<object>(CloseUpdateDialog);
            ViewModel.CancelUpdateCommand = closeWindowCommand;

            var okCommand = new DelegateCommand(AcceptUpdate);
            ViewModel.AcceptUpdateCommand = okCommand;
        }

        private void InitializeView()
        {
            // Leaves the view empty until update info has arrived.
            if (_updateInfo == null)
            {
                return;
            }

            ViewModel.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ViewModel.NewVersion = _updateInfo.NewVersion;
            ViewModel.UpdateId = _updateInfo.Id;
            ViewModel.UpdateSourceUrl = _updateInfo.Source;
            ViewModel.ReleaseDate = _updateInfo.ReleaseDate;
            foreach (string s in _updateInfo.Infos)
            {
                // Appends on every call, so a second update info adds its lines after the earlier
                // ones.
                ViewModel.AdditionalInformation += s + "\r\n";
            }
        }

        private void GetUpdateInformation(UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
            InitializeView();
        }

        private void AcceptUpdate()
        {
            // Only absolute http or https addresses are opened; anything else, or a missing
            // address, does nothing.
            if (!Uri.TryCreate(ViewModel.UpdateSourceUrl, UriKind.Absolute, out var sourceUri)
                || (sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            Process.Start(sourceUri.AbsoluteUri);
            // Published after the browser is started, so listeners see the update as accepted even
            // though it only opens the download page.
            _eventAggregator.GetEvent<UpdateProgramEvent>().Publish(true);
        }

        private void CloseUpdateDialog(object win)
        {
            // The command parameter has to be the dialog window; anything else is ignored.
            if (!(win is Window window))
            {
                return;
            }
            window.DialogResult = false;
            window.Close();
        }

        protected override void Clean()
        {
        }
    }
}
