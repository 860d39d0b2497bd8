using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVKComLIB;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Interfaces;
using Unity;
using Unity.Lifetime;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// Records the dialogs a test's code asks for, and answers them as the test says. Message boxes
    /// and windows need WPF, which Mono lacks.
    /// </summary>
    public class DialogRecorder : IDialogService
    {
        public readonly List<string> Boxes = new List<string>();
        public readonly List<string> Windows = new List<string>();
        public DialogMessageBoxResult Answer = DialogMessageBoxResult.No;
        public string FileName;
        public object WindowResult;

        public DialogMessageBoxResult ShowMessageBox(string message, string caption, DialogMessageBoxButton button) { Boxes.Add(caption + ": " + message); return Answer; }
        public SaveFileDialogResult ShowSaveFileDialog(string filter, string title, int type = 0) { return new SaveFileDialogResult { FileName = FileName, Result = FileName != null }; }
        public SaveFileDialogResult ShowSaveFileDialog(string filter, string title, string fileName, int type = 0) { return ShowSaveFileDialog(filter, title, type); }
        public SaveFileDialogResult ShowSaveFileDialog(string filter, string defaultExtension, string title, string fileName, int type = 0) { return ShowSaveFileDialog(filter, title, type); }
        public OpenFileDialogResult ShowOpenFileDialog(string filter, string title, int type = 0) { return new OpenFileDialogResult { FileName = FileName, FileNames = new[] { FileName }, Result = FileName != null }; }
        public OpenFileDialogResult ShowOpenFileDialog(string filter, string title, bool multiSelect, int type = 0) { return ShowOpenFileDialog(filter, title, type); }
        public void ShowWindow<TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false) where TView : IView where TViewModel : ViewModelBase { Windows.Add(title); }
        public TResult ShowWindow<TResult, TView, TViewModel>(string title, bool setOwner = true, bool showInTaskbar = false) where TView : IView where TViewModel : ViewModelBase { Windows.Add(title); return (TResult)WindowResult; }
    }

    /// <summary>
    /// Gives each resource key back as its text: the program's LocalizationService looks strings up
    /// in the WPF application's resources, which Mono lacks.
    /// </summary>
    public class KeyLocalization : ILocalizationService
    {
        public string GetResourceString(string resourceKey) { return resourceKey; }
    }

    /// <summary>
    /// Regions as plain lists of views: the program's regions live in WPF controls, which Mono
    /// lacks.
    /// </summary>
    public class ListRegionManager : IRegionManager, IRegionCollection
    {
        public class ListRegion : List<object>, IRegion, IViewsCollection
        {
            public IViewsCollection ActiveViews { get { return this; } }
            void IRegion.Remove(object view) { Remove(view); }
        }

        private readonly Dictionary<string, ListRegion> _regions = new Dictionary<string, ListRegion>();

        public IRegionCollection Regions { get { return this; } }

        public IRegion this[string regionName]
        {
            get
            {
                if (!_regions.ContainsKey(regionName)) _regions[regionName] = new ListRegion();
                return _regions[regionName];
            }
        }
    }

    /// <summary>
    /// The services in a container, built in the order and with the lifetimes of the program's
    /// Bootstrapper.ConfigureContainer, which itself cannot run under Mono (it touches
    /// PresentationFramework). Only the WPF-bound parts differ: the dialog service is a
    /// <see cref="DialogRecorder"/>, strings come from <see cref="KeyLocalization"/>, regions are
    /// <see cref="ListRegionManager"/> lists, and the USB
    /// watcher (WMI) is left out. Under Mono %APPDATA%
    /// follows XDG_CONFIG_HOME, which is pointed at a temporary folder when nothing set it.
    /// </summary>
    public static class ProgramContainer
    {
        public static IUnityContainer Create(DialogRecorder dialogs)
        {
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "SYRELIX.Tests.AppData"));

            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator(), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IRegionManager>(new ListRegionManager(), new ContainerControlledLifetimeManager());
            container.RegisterType<IXmlReaderService, XmlReaderService>();
            container.RegisterInstance<IDialogService>(dialogs, new ContainerControlledLifetimeManager());
            container.RegisterType<ILocalizationService, KeyLocalization>();
            container.RegisterInstance<IRegionViewService>(new RegionViewService(container.Resolve<IUnityContainer>(), container.Resolve<IRegionManager>()), new ContainerControlledLifetimeManager());
            container.RegisterInstance<IManager>(new Manager(), new ContainerControlledLifetimeManager());
            container.RegisterInstance<ILoggerService>(new LoggerService(), new ContainerControlledLifetimeManager());
            container.RegisterType<ILogfileViewerService, LogfileViewerService>();
            container.RegisterType(typeof(IMessageService), typeof(MessageService));
            container.RegisterInstance<ILockedContentService>(new LockedContentService(container.Resolve<IEventAggregator>(), container.Resolve<ILoggerService>()), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IUserSettingsRepository), typeof(UserSettingsRepository));
            container.RegisterType(typeof(ISettingsService), typeof(SettingsService));
            container.RegisterType(typeof(IUserSettingsSerializeService), typeof(UserSettingsSerializeService));
            container.RegisterType<ICommunicationService, CommunicationService>(new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(IConverterService), typeof(ConverterService));
            container.RegisterInstance<IBoardMemoryService>(new BoardMemoryService(container.Resolve<IEventAggregator>(), container.Resolve<ILocalizationService>(), container.Resolve<ILockedContentService>(), container.Resolve<IMessageService>(), container.Resolve<IXmlReaderService>()), new ContainerControlledLifetimeManager());
            container.RegisterType(typeof(ILicenseValidationService), typeof(LicenseValidationService));
            container.RegisterType(typeof(IUpdateService), typeof(UpdateService));
            container.RegisterType(typeof(IShutdownService), typeof(ShutdownService));
            container.RegisterType<IZEvkitComm, ZEvkitComm>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<ICommunicationState>(new CommunicationState(container.Resolve<IEventAggregator>(), container.Resolve<IZEvkitComm>()), new ContainerControlledLifetimeManager());
            container.RegisterType<ICalibrationService, CalibrationService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommandInputProcessorService, CommandInputProcessorService>();
            container.RegisterType<IExecuteScriptService, ExecuteScriptService>();
            return container;
        }

        /// <summary>
        /// Connects the plugged-in EVKIT stand-in's IPS2550 (or the device named) as the screens do:
        /// the board is discovered and identified, selected and connected, and the chip's I2C
        /// interface is opened on module 0 at 5 V.
        /// </summary>
        public static void ConnectBoard(IUnityContainer container, string deviceName = null)
        {
            var manager = container.Resolve<IManager>();
            manager.Settings.UserSettings.CommSettings.I2CAddress = 0x18;
            manager.Settings.SessionSettings.DeviceName = deviceName ?? manager.Settings.ConfigurationSettings.Device_IPS2550;
            var comm = (CommunicationService)container.Resolve<ICommunicationService>();
            var device = new Device { Id = new EVKComm().DiscoverDevices(0).Single(), FriendlyId = "EVKCommBoard", Type = DomainBoardType.EVKHidDevice };
            Assert.True(comm.AutoIdentifyDevice(device));
            comm.SelectedDevice = device;
            var evkit = container.Resolve<IZEvkitComm>();
            Assert.True(evkit.Connect());
            Assert.True(evkit.Initialize(0, container.Resolve<IBoardMemoryService>().ReadFileInterfaces.Select(i => i.Name).ToList().IndexOf("I2C"), 1));
        }
    }
}
