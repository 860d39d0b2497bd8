/*
 * Starts the Prism/Unity application: the bootstrapper builds a module catalog from a Modules
 * folder next to the executing assembly and registers the application's services in the Unity
 * container. It then resolves the Shell window, makes it the main window and shows it once modules
 * are initialized. Container setup also applies the startup language, loads saved user settings
 * from the default config path and chooses a colour resource dictionary. Two event-aggregator
 * subscriptions close the application when a license is declined or an update is requested.
 */
using System;
using System.Reflection;
using System.Windows;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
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
using SYRELIX.localization;
using System.Windows.Markup;
using System.IO;

namespace SYRELIX.presentation
{
    public class Bootstrapper :  UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // Resolving through the container lets Unity inject Shell's dependencies; the base
            // bootstrapper keeps the result in Shell, which InitializeShell casts back.
            return Container.Resolve<Shell>();
        }

        protected override void InitializeModules()
        {
            base.InitializeModules();
            // Prism's bootstrapper runs InitializeShell before InitializeModules, so MainWindow is
            // already set here and the window appears only after base module initialization has
            // finished.
            Application.Current.MainWindow.Show();
        }

        private void UpdateAvailable(UpdateInfo updateInfo)
        {
            
            Container.Resolve<IEventAggregator>().GetEvent<UpdateAvailableEvent>().Publish(updateInfo);
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            // The cast requires that CreateShell returned a Shell; any other DependencyObject
            // would throw InvalidCastException here.
            Application.Current.MainWindow = (Shell)Shell;
        }
        protected override IModuleCatalog CreateModuleCatalog()
        {
            var catalog = new DirectoryModuleCatalog();
            // If the assembly location cannot be resolved, the error is shown in a message box and
            // the catalog is returned without a ModulePath.
            try
            {
                string groupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // ModulePath becomes the Modules subfolder of the directory that holds the
                // executing assembly.
                catalog.ModulePath = groupPath + @"\Modules";
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
            
            

            return catalog;
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
       
           
            // RegisterType without a lifetime manager yields a new instance on each resolve, while
            // RegisterInstance entries and types given ContainerControlledLifetimeManager are
            // shared single instances.
            Container.RegisterType<IMSDCOMService, MSDCOMService>();
            Container.RegisterType<IXmlReaderService, XmlReaderService>();
            Container.RegisterType<IDialogService, DialogService>();
            Container.RegisterType<ILocalizationService, LocalizationService>();
            Container.RegisterInstance(typeof(IRegionViewService), new RegionViewService(Container.Resolve<IUnityContainer>(), Container.Resolve<IRegionManager>()), new ContainerControlledLifetimeManager());
            Container.RegisterInstance(typeof(IManager), new Manager(), new ContainerControlledLifetimeManager());
            Container.RegisterInstance(typeof(ILoggerService), new LoggerService(), new ContainerControlledLifetimeManager());
            Container.RegisterType<ILogfileViewerService, LogfileViewerService>();
            Container.RegisterType(typeof(IMessageService), typeof(MessageService));
            Container.RegisterInstance(typeof(ILockedContentService), new LockedContentService(Container.Resolve<IEventAggregator>(),Container.Resolve<ILoggerService>()), new ContainerControlledLifetimeManager());
            Container.RegisterType(typeof(IUserSettingsRepository), typeof(UserSettingsRepository));
            Container.RegisterType(typeof(IUserSettingsSerializeService), typeof(UserSettingsSerializeService));
            Container.RegisterType<ICommunicationService, CommunicationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType(typeof(IConverterService), typeof(ConverterService));
            Container.RegisterType(typeof(ICommandInputProcessorService), typeof(CommandInputProcessorService));
            
            // Registration order matters: this constructor resolves the localization,
            // locked-content, message and XML reader services, so they must be registered above
            // this line.
            Container.RegisterInstance(typeof(IBoardMemoryService), new BoardMemoryService(Container.Resolve<IEventAggregator>(), Container.Resolve<ILocalizationService>(), Container.Resolve<ILockedContentService>(), Container.Resolve<IMessageService>(), Container.Resolve<IXmlReaderService>()), new ContainerControlledLifetimeManager());
            Container.RegisterInstance(typeof(IUSBDetectorService), new USBDetectorService(Container.Resolve<IEventAggregator>()), new ContainerControlledLifetimeManager());
            Container.RegisterType(typeof(IExecuteScriptService), typeof(ExecuteScriptService));
            
            
            Container.RegisterType(typeof(ILicenseValidationService), typeof(LicenseValidationService));
            Container.RegisterType(typeof(IUpdateService), typeof(UpdateService));
            Container.RegisterType(typeof(IShutdownService), typeof(ShutdownService));
            Container.RegisterType<ILanguageStartUpService, LanguageStartUpService>();
            Container.RegisterType<ILogfileViewerService, LogfileViewerService>();

            Container.RegisterInstance(typeof(ICommunicationState), new CommunicationState(Container.Resolve<IEventAggregator>()), new ContainerControlledLifetimeManager());
            Container.RegisterType<IZEvkitComm, ZEvkitComm>(new ContainerControlledLifetimeManager());
            
            
            // Language and user settings are applied during container setup, before the shell is
            // created.
            var languageStartUpService = Container.Resolve<ILanguageStartUpService>();
            languageStartUpService.SetLanguage();
            var userSettingsSerializeService = Container.Resolve<IUserSettingsSerializeService>();
            var commonData = Container.Resolve<IManager>();
            var messageService = Container.Resolve<IMessageService>();
            var localizationService = Container.Resolve<ILocalizationService>();
            SerializationResult result = userSettingsSerializeService.DeserializeUserSettings(commonData.DefaultConfigFilePath);
            if (!result.Success)
            {
                // A failed settings load does not stop startup; the error is shown at low severity
                // and setup continues.
                messageService.ShowInformation(result.ErrorMessage, domain.Enums.SeverityEnum.Low, true);
            }
            
            string path = @".\Resources\ColorResources.xaml";
            Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
            // The relative path is resolved against the current working directory; when no file
            // exists there, the ColorResources.xaml packed in the infrastructure.wpf assembly is
            // used instead.
            if (!File.Exists(path))
            {
                uri = new Uri("/SYRELIX.infrastructure.wpf;component/Colors/ColorResources.xaml", UriKind.RelativeOrAbsolute);
            }
            var colorResourceDictionary = new ColorResourceDictionary();
            colorResourceDictionary.SetDictionary(uri);
            languageStartUpService.SetLanguage();
            // OverrideMetadata sets the default Language for every FrameworkElement. WPF accepts
            // only one override per type, so this line must run once per process, before elements
            // read the property.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(languageStartUpService.GetLanguage())));
            IEventAggregator eventAggregator = Container.Resolve<IEventAggregator>();
            // CheckLicense and UpdateProgram are the handlers that shut the application down.
            eventAggregator.GetEvent<LicenseStatusChangedEvent>().Subscribe(CheckLicense);
            eventAggregator.GetEvent<UpdateProgramEvent>().Subscribe(this.UpdateProgram);
        }

        private void UpdateProgram(bool? update)
        {
            // With bool?, only true matches; null and false leave the application running.
            if (update == true)
            {
                Application.Current.Shutdown();
            }
        }

        private void CheckLicense(bool? agreedToLicense)
        {
            // Only an explicit false shuts down; null or true is ignored.
            if (agreedToLicense == false)
            {
                Application.Current.Shutdown();
            }
        }
    }
    
}
