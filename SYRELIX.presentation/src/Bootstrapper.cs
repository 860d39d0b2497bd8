namespace SYRELIX.presentation
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Markup;
    using SYRELIX.domain;
    using SYRELIX.domain.Enums;
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.infrastructure.wpf;
    using SYRELIX.localization;
    using SYRELIX.localization.Interfaces;
    using SYRELIX.services;
    using SYRELIX.services.Data;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.UnityExtensions;
    using Unity;
    using Unity.Lifetime;

    /// <summary>
    /// The entry-point for the model.
    /// </summary>
    public class Bootstrapper : UnityBootstrapper
    {
        /// <summary>
        /// Creates the shell or main window of the application.
        /// </summary>
        /// <returns>The shell of the application.</returns>
        /// <remarks>
        /// If the returned instance is a <see cref="DependencyObject"/>, the
        /// <see cref="Bootstrapper"/> will attach the default <see cref="IRegionManager"/> of
        /// the application in its <see cref="RegionManager.RegionManagerProperty"/> attached property
        /// in order to be able to add regions by using the <see cref="RegionManager.RegionNameProperty"/>
        /// attached property from XAML.
        /// </remarks>
        protected override DependencyObject CreateShell()
        {
            return this.Container.Resolve<Shell>();
        }

        /// <summary>
        /// Initializes the modules.
        /// </summary>
        protected override void InitializeModules()
        {
            base.InitializeModules();
            // The modules are in place now, so an available update reaches their subscribers.
            this.Container.Resolve<IUpdateService>().CheckForUpdate(UpdateAvailable);
            // Prism runs InitializeShell before this method, so MainWindow is already the shell
            // here. The window is shown only after the modules have initialized.
            Application.Current.MainWindow.Show();
        }

        /// <summary>
        /// Publishes the information about an available update.
        /// </summary>
        /// <param name="updateInfo">The update information.</param>
        private void UpdateAvailable(UpdateInfo updateInfo)
        {
            var evMan = this.Container.Resolve<IEventAggregator>();
            evMan.GetEvent<UpdateAvailableEvent>().Publish(updateInfo);
        }

        /// <summary>
        /// This method is called right after the CreateShell() call.
        /// </summary>
        protected override void InitializeShell()
        {
            base.InitializeShell();
            // With the shell set as MainWindow, the Show call above and
            // Application.Current.Shutdown act on it.
            Application.Current.MainWindow = (Window)this.Shell;
        }

        /// <summary>
        /// Creates the <see cref="IModuleCatalog"/> used by Prism.
        /// </summary>
        /// <returns>The resulting <see cref="IModuleCatalog"/>.</returns>
        protected override IModuleCatalog CreateModuleCatalog()
        {
            DirectoryModuleCatalog moduleCatalog = new DirectoryModuleCatalog();
            try
            {
                var thisExecutable = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Modules are found in the Modules folder beside the executable. If the path
                // cannot be worked out, a message is shown and the catalog is returned without a
                // path.
                moduleCatalog.ModulePath = thisExecutable + "\\Modules";
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return moduleCatalog;
        }

        /// <summary>
        /// Configures the <see cref="IUnityContainer"/>. May be overwritten in a derived class to add specific
        /// type mappings and required instances.
        /// </summary>
        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            this.Container.RegisterType<IXmlReaderService, XmlReaderService>();
            this.Container.RegisterType<IDialogService, DialogService>();
            this.Container.RegisterType<ILocalizationService, LocalizationService>();
            // Instances built here resolve their dependencies right away, so the order matters.
            // ILockedContentService needs ILoggerService, IBoardMemoryService needs
            // ILockedContentService, and ICommunicationState needs IZEvkitComm, so each must be
            // registered first. Types registered without a lifetime manager give a new instance on
            // every resolve.
            this.Container.RegisterInstance<IRegionViewService>(new RegionViewService(this.Container.Resolve<IUnityContainer>(), this.Container.Resolve<IRegionManager>()), new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<IManager>(new Manager(), new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<ILoggerService>(new LoggerService(), new ContainerControlledLifetimeManager());
            this.Container.RegisterType<ILogfileViewerService, LogfileViewerService>();
            this.Container.RegisterType(typeof(IMessageService), typeof(MessageService));          
            this.Container.RegisterInstance<ILockedContentService>(new LockedContentService(this.Container.Resolve<IEventAggregator>(), this.Container.Resolve<ILoggerService>()), new ContainerControlledLifetimeManager());
            this.Container.RegisterType(typeof(IUserSettingsRepository), typeof(UserSettingsRepository));
            this.Container.RegisterType(typeof(ISettingsService), typeof(SettingsService));
            this.Container.RegisterType(typeof(IUserSettingsSerializeService), typeof(UserSettingsSerializeService));
            // This is a single shared instance, so the connection closed when the shell closes is
            // the one the modules used.
            this.Container.RegisterType<ICommunicationService, CommunicationService>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType(typeof(IConverterService), typeof(ConverterService));
            this.Container.RegisterInstance<IBoardMemoryService>(new BoardMemoryService(this.Container.Resolve<IEventAggregator>(), this.Container.Resolve<ILocalizationService>(), this.Container.Resolve<ILockedContentService>(), this.Container.Resolve<IMessageService>(), this.Container.Resolve<IXmlReaderService>()), new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<IUSBDetectorService>(new USBDetectorService(this.Container.Resolve<IEventAggregator>()), new ContainerControlledLifetimeManager());
            this.Container.RegisterType(typeof(ILicenseValidationService), typeof(LicenseValidationService));
            this.Container.RegisterType(typeof(IUpdateService), typeof(UpdateService));
            this.Container.RegisterType(typeof(IShutdownService), typeof(ShutdownService));
            this.Container.RegisterType<ILanguageStartUpService, LanguageStartUpService>();
            this.Container.RegisterType<ILogfileViewerService, LogfileViewerService>();
            this.Container.RegisterType<IZEvkitComm, ZEvkitComm>(new ContainerControlledLifetimeManager());
            this.Container.RegisterInstance<ICommunicationState>(new CommunicationState(this.Container.Resolve<IEventAggregator>(), this.Container.Resolve<IZEvkitComm>()), new ContainerControlledLifetimeManager());
            this.Container.RegisterType<ICalibrationService, CalibrationService>(new ContainerControlledLifetimeManager());
            this.Container.RegisterType<ICommandInputProcessorService, CommandInputProcessorService>();
            this.Container.RegisterType<IExecuteScriptService, ExecuteScriptService>();
            
            // Get the stored/last used language
            var theLanguageHandler = this.Container.Resolve<ILanguageStartUpService>();
            theLanguageHandler.SetLanguage();

            var serializeService = this.Container.Resolve<IUserSettingsSerializeService>();
            var manager = this.Container.Resolve<IManager>();
            var messageService = this.Container.Resolve<IMessageService>();
            var theLocalizationService = this.Container.Resolve<ILocalizationService>();

            // Load the persited UserSettings
            var result = serializeService.DeserializeUserSettings(manager.DefaultConfigFilePath);

            // A failed settings load only shows a critical message, and startup continues.
            if (!result.Success)
            {
                messageService.ShowInformation(result.ErrorMessage, SeverityEnum.Critical, true);          
            }

            // Now, map the correct color resource set

            // Use the color resources beside the executable if they exist, otherwise the ones embedded in the library
            var colorResPath = @".\Resources\ColorResources.xaml";
            var themeResourceUri = new Uri(colorResPath, UriKind.RelativeOrAbsolute);

            if (!File.Exists(colorResPath))
            {
                // This falls back to the dictionary embedded in the infrastructure.wpf assembly.
                themeResourceUri = new Uri(("/SYRELIX.infrastructure.wpf;component/Colors/ColorResources.xaml"), UriKind.RelativeOrAbsolute);
            }

            var colorResDictionary = new ColorResourceDictionary();
            colorResDictionary.SetDictionary(themeResourceUri);
          
            theLanguageHandler.SetLanguage();
            // OverrideMetadata can be called only once per type in a process, so this block must
            // run only once. It sets the default Language of every element, which WPF uses to
            // format bound values.
            FrameworkElement.LanguageProperty.OverrideMetadata(
           typeof(FrameworkElement),
           new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(theLanguageHandler.GetLanguage())));

            // Handle the local event for the license agree process
            var eventAggregator = this.Container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(CheckLicense, true);
            eventAggregator.GetEvent<UpdateProgramEvent>().Subscribe(UpdateProgram, true);
        }

        private void UpdateProgram(bool? obj)
        {
            // Only true shuts down. False and null are ignored.
            if (obj != null && obj==true)
            {
                Application.Current.Shutdown();
            }
        }

        private void CheckLicense(bool? agreedToLicense)
        {
            // Only an explicit refusal closes the application. A value of true or null keeps it
            // running.
            if (agreedToLicense == false)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
