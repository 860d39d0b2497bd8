/*
 * Edits the communication settings stored in ISettingsService.CurrentSettings. The constructor
 * copies the I2C, SPI and integrity-check values into the view model. SaveSettings copies them
 * back and closes every window titled "Communication Settings". A SetDefaultIcCheck event can set
 * the integrity check in both places at once. The SPI controls are enabled only when the session
 * device is the IPS2200.
 */
using System.Linq;
using System.Threading;
using System.Windows;
using SYRELIX.domain.CollectionPatterns;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.EntityCollections;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.ComponentModel;

namespace SYRELIX.modules.content.Presenters
{
    public class CommSettingsViewPresenter : PresenterDisposibleBase<ICommSettingsView, CommSettingsViewModel>
    {
        #region Fields
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly II2CSpeedCollection _i2CSpeedCollection;
        private readonly IManager _manager;

        #endregion

        #region Constructors

        public CommSettingsViewPresenter(ICommSettingsView view, IEventAggregator eventAggregator, ILoggerService loggerService,
                                IDialogService dialogService,ISettingsService settingsService,II2CSpeedCollection i2CSpeedCollection, IManager manager)
                                : base(view)
        {
            // loggerService is checked here along with the other dependencies.
            Watcher.AssertNotNull(() => eventAggregator,() => loggerService, () => dialogService, () => settingsService,() => i2CSpeedCollection,()=> manager);
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _settingsService = settingsService;
            _i2CSpeedCollection = i2CSpeedCollection;
            _manager = manager;
            // The default integrity-check subscription is made before the view model is filled. An
            // event that arrives during construction is still applied to both the settings and the
            // view model.
            _eventAggregator.GetEvent<SetDefaultIcCheck>().Subscribe(setDefaultIcSetting);
            ViewModel.I2CAddress = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress;
            ViewModel.I2CAddress2 = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
            ViewModel.SPISpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.SPISpeed;
            ViewModel.SPIDORD = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIDataOrder;
            ViewModel.SPICPHA = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPhase;
            ViewModel.SPICPOL = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPolarity;
            ViewModel.IntegrityCheck = _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;
            ViewModel.IsSDA_SCL = _settingsService.CurrentSettings.UserSettings.CommSettings.IsSDA_SCL;
            ViewModel.IsCOSP_SINP = _settingsService.CurrentSettings.UserSettings.CommSettings.IsCOSP_SINP;
            // Finds the speed entry whose Value equals the stored speed. If no entry matches, the
            // item is null and the index falls back to 0 on the next line, although the stored
            // speed itself stays unchanged.
            ViewModel.I2CSpeedItem = _i2CSpeedCollection.I2CSpeed.FirstOrDefault(v => v.Value == _settingsService.CurrentSettings.UserSettings.CommSettings.I2CSpeed);
            ViewModel.I2CSpeedIndex = ViewModel.I2CSpeedItem?.Index ?? 0;
            DelegateCommand SaveSettingsCommand = new DelegateCommand(SaveSettings);
            ViewModel.SaveSettingsCommand = SaveSettingsCommand;
            ViewModel.I2CSpeedCollection = _i2CSpeedCollection.I2CSpeed;
            ViewModel.PropertyChanged += HandlePropertyChanged;
            // The device name comes from the settings service's session, while the IPS2200 name
            // comes from the manager's configuration. Any device other than IPS2200 gets the SPI
            // settings disabled.
            if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                ViewModel.EnableSPISettings = true;
            }
            else
            {
                ViewModel.EnableSPISettings = false;
            }
        }
        /// <summary>
        /// Subscribed in the constructor and removed in Clean. It reacts to no property, so view
        /// model edits reach the settings only through SaveSettings.
        /// </summary>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        #endregion

        #region Command handlers
        private void SaveSettings()
        {
            // Each value is copied back field by field. Settings that are not listed here are left
            // as they were.
            _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress = ViewModel.I2CAddress;
            _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2 = ViewModel.I2CAddress2;
            // The stored speed is kept if no speed item is selected, because I2CSpeedItem may be
            // null when the stored speed was not in the collection.
            if (ViewModel.I2CSpeedItem != null)
                _settingsService.CurrentSettings.UserSettings.CommSettings.I2CSpeed = ViewModel.I2CSpeedItem.Value;
            _settingsService.CurrentSettings.UserSettings.CommSettings.SPISpeed = ViewModel.SPISpeed;
            _settingsService.CurrentSettings.UserSettings.CommSettings.SPIDataOrder = ViewModel.SPIDORD;
            _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPhase = ViewModel.SPICPHA;
            _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPolarity = ViewModel.SPICPOL;
            _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck = ViewModel.IntegrityCheck;
            _settingsService.CurrentSettings.UserSettings.CommSettings.IsSDA_SCL = ViewModel.IsSDA_SCL;
            _settingsService.CurrentSettings.UserSettings.CommSettings.IsCOSP_SINP = ViewModel.IsCOSP_SINP;

            // The window is closed only after every value has been stored.
            CloseSettingsWindow();
        }

        /// <summary>
        /// Kept apart from SaveSettings so that storing the values names no WPF type.
        /// </summary>
        private void CloseSettingsWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window != null)
                {
                    // Matches the exact title and does not stop at the first match, so every
                    // window with this title is closed.
                    if (window.Title != null && window.Title == "Communication Settings")
                    {
                        window.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Maps 0 to integrity check off and 1 to on. Any other value changes nothing. The calling
        /// thread is blocked for 30 ms before either update.
        /// </summary>
        public void setDefaultIcSetting(int obj)
        {
            Thread.Sleep(30);
            if (obj == 0)
            {
                _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck = false;
                // The settings object is written first and then copied into the view model, so
                // both hold the same value afterwards.
                ViewModel.IntegrityCheck = _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;
            }
            else if (obj == 1)
            {
                _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck = true;
                ViewModel.IntegrityCheck = _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;
            }
        }
        #endregion

        #region clean
        protected override void Clean()
        {
            // Only the PropertyChanged handler is detached here.
            ViewModel.PropertyChanged -= HandlePropertyChanged;
        }
        #endregion

    }
}
