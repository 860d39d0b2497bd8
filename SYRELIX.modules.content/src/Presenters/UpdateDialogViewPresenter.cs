/*
 * Backs the software update dialog. The constructor wires the cancel, accept and ignore commands,
 * then asks the update service for update information through a callback that fills the view
 * model. Accept opens the update source only if it is an absolute http or https URL, then
 * publishes UpdateProgramEvent. Ignore records the offered version with NoUpdate before closing.
 * Cancel closes the dialog with DialogResult false.
 */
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
    public class UpdateDialogViewPresenter : PresenterDisposibleBase<IUpdateDialogView, UpdateDialogViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IUpdateService _updateService;
        /// <summary>
        /// Stays null until the update service calls back. InitializeView does nothing until then.
        /// </summary>
        private UpdateInfo _updateInfo;

        public UpdateDialogViewPresenter(IUpdateDialogView view, IEventAggregator eventAggregator, IUpdateService updateService) 
            : base(view)
        {
            Watcher.AssertNotNull(
                () => eventAggregator,
                () => updateService);

            _eventAggregator = eventAggregator;
            _updateService = updateService;

            var closeWindowCommand = new DelegateCommand<object>(CloseUpdateDialog);
            ViewModel.CancelUpdateCommand = closeWindowCommand;

            var okCommand = new DelegateCommand(AcceptUpdate);
            ViewModel.AcceptUpdateCommand = okCommand;

            ViewModel.IgnoreUpdateCommand = new DelegateCommand<object>(IgnoreUpdate);

            // The dialog is opened after the update check has published; it checks again and is
            // filled when that check finds the update.
            updateService.CheckForUpdate(GetUpdateInformation);
        }

        private void InitializeView()
        {
            if (_updateInfo == null)
            {
                return;
            }

            // The current version is that of the assembly containing this presenter.
            ViewModel.CurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ViewModel.NewVersion = _updateInfo.NewVersion;
            ViewModel.UpdateId = _updateInfo.Id;
            ViewModel.UpdateSourceUrl = _updateInfo.Source;
            ViewModel.ReleaseDate = _updateInfo.ReleaseDate;
            // A CR-LF pair follows every line, and the lines are appended to any existing text.
            // For example, Infos {"a","b"} adds "a\r\nb\r\n", and a second callback would append
            // the lines again.
            foreach (string s in _updateInfo.Infos)
            {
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
            // Relative, empty or null URLs and any scheme other than http or https return without
            // launching anything and without publishing.
            if (!Uri.TryCreate(ViewModel.UpdateSourceUrl, UriKind.Absolute, out var sourceUri)
                || (sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            // The normalized absolute URI is launched, not the raw view model text.
            Process.Start(sourceUri.AbsoluteUri);
            // The event is published only after Process.Start returns, so it is skipped if the
            // launch throws.
            _eventAggregator.GetEvent<UpdateProgramEvent>().Publish(true);
        }

        /// <summary>
        /// Adds the offered version to the black list, so it is not offered again, and closes the
        /// dialog.
        /// </summary>
        private void IgnoreUpdate(object win)
        {
            _updateService.NoUpdate(ViewModel.NewVersion);
            CloseUpdateDialog(win);
        }

        private void CloseUpdateDialog(object win)
        {
            // The command parameter must be the dialog's Window; any other value leaves the dialog
            // open.
            if (!(win is Window window))
            {
                return;
            }
            window.DialogResult = false;
            window.Close();
        }

        /// <summary>
        /// The constructor makes no aggregator subscriptions, so there is nothing to undo here.
        /// </summary>
        protected override void Clean()
        {
        }
    }
}
