/*
 * Lets the user pick a device model. Each of three commands copies one device name from the
 * manager's configuration settings into the session's DeviceName in the settings service. It then
 * closes every open window titled "Device model". The three handlers differ only in which
 * configured name they copy. The logger service is checked for null but not kept, and no event
 * subscriptions are made.
 */
using SYRELIX.infrastructure; 
using SYRELIX.infrastructure.Interfaces; 
using SYRELIX.modules.content.ViewModels; 
using SYRELIX.modules.content.Views.Interfaces; 
using SYRELIX.services; 
using SYRELIX.services.Enums; 
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces; 
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events; 
using System.Text; using System.Threading.Tasks;
using System.Windows;
namespace SYRELIX.modules.content.Presenters 
{
    /// <summary>
    /// Holds no state of its own beyond the injected services. The choice takes effect only through
    /// CurrentSettings.SessionSettings.
    /// </summary>
    public class ModelOptionPopUpViewPresenter : PresenterDisposibleBase<IModelOptionPopUpView, ModelOptionPopUpViewModel>
    {
        #region Fields
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly IManager _manager;
        #endregion
        #region Constructor
        public ModelOptionPopUpViewPresenter(IModelOptionPopUpView view, IEventAggregator eventAggregator, ILoggerService loggerService,
            IDialogService dialogService, ISettingsService settingsService, IManager manager
            )
            : base(view)
        {
            // The logger is asserted non-null here but is never stored.
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => settingsService);
            Watcher.AssertNotNull(() => manager);



            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _settingsService = settingsService;
            _manager = manager;


        
            // Initialize commands.
            ViewModel.SaveDevice2551Command = new DelegateCommand(SaveDevice2551Command);
            // Each command takes no parameter and is bound once here. The view decides which
            // button triggers which command.
            ViewModel.SaveDevice2550Command = new DelegateCommand(SaveDevice2550Command);
            ViewModel.SaveDevice2200Command = new DelegateCommand(SaveDevice2200Command);

        }
        #endregion
        #region Methods

        /// <summary>
        /// Picks the RAA2P2551 entry. The settings object is only changed in memory; no save call
        /// is made here.
        /// </summary>
        private void SaveDevice2551Command()
        {
        
            _settingsService.CurrentSettings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_RAA2P2551;
            
            // Compares the exact title and closes every matching window, not just the first one.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window != null)
                {
                    if (window.Title != null)
                    {
                        if (window.Title == "Device model")
                        {
                            window.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as SaveDevice2551Command, using the IPS2550 device name.
        /// </summary>
        private void SaveDevice2550Command()
        {

            _settingsService.CurrentSettings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2550;

            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window != null)
                {
                    if (window.Title != null)
                    {
                        if (window.Title == "Device model")
                        {
                            window.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as SaveDevice2551Command, using the IPS2200 device name.
        /// </summary>
        private void SaveDevice2200Command()
        {

            _settingsService.CurrentSettings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2200;

            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window != null)
                {
                    if (window.Title != null)
                    {
                        if (window.Title == "Device model")
                        {
                            window.Close();
                        }
                    }
                }
            }
        }


        #endregion
        #region IPresenter implementation
        /// <summary>
        /// Nothing to release, because the constructor subscribes to no events.
        /// </summary>
        protected override void Clean()
        {
        }
        #endregion
    }
}
