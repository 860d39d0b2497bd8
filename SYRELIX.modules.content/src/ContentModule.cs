/*
 * Configures the content module's dependency injection and its starting screen layout.
 * InitializeModule first lets the base class run. It then registers in the Unity container one
 * collection type, each view interface against its WPF view class, and each IPresenter<view, view
 * model> pairing against its presenter class. All presenter registrations except two use Unity's
 * default transient lifetime, so each resolve builds a fresh presenter; the output and gain/offset
 * presenters are shared per container. Last, six views are placed into named shell regions through
 * the region view service, after all registrations, so every view type those calls name is already
 * mapped.
 */
using SYRELIX.infrastructure;
using SYRELIX.modules.content.Presenters;
using SYRELIX.modules.content.Views;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.EntityCollections;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using System.Linq.Expressions;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content
{
    /// <summary>
    /// Module entry point: it keeps the region view service from construction and does all its work
    /// in the InitializeModule override.
    /// </summary>
    public class ContentModule : ModuleBase
    {
        /// <summary>
        /// Used only by the region placements at the end of InitializeModule; it is assigned once
        /// in the constructor and, being readonly, never replaced.
        /// </summary>
        private readonly IRegionViewService _regionViewService;

        /// <summary>
        /// The container and region manager are handed to the base class; only the region view
        /// service is kept by this class.
        /// </summary>
        public ContentModule(IUnityContainer unityContainer,
                                IRegionManager regionManager,
                                IRegionViewService regionViewService)
            : base(unityContainer, regionManager)
        {
            Watcher.AssertNotNull(() => regionViewService);

            _regionViewService = regionViewService;
        }

        protected override void InitializeModule()
        {
            // Runs before any registration below, so whatever the base class sets up is in place
            // first; moving the call later would change that order.
            base.InitializeModule();

            // Register models and collections
            this.Container.RegisterType<II2CSpeedCollection, I2CSpeedCollection>();

            // Register views and their presenters
            this.Container.RegisterType<IWizardSelectSetupView, WizardSelectSetupView>();
            // Each screen follows the same pair: the view interface to its concrete view, then
            // IPresenter<view interface, view model> to the presenter class. Code that asks the
            // container for that exact closed generic type gets this presenter. The view model
            // types themselves are not registered, so Unity builds them as concrete classes. If
            // the view model in the generic differs from the one a caller asks for, that resolve
            // finds no mapping for the interface and fails.
            this.Container.RegisterType<
                IPresenter<IWizardSelectSetupView, ViewModels.WizardSelectSetupViewModel>,
                WizardSelectSetupViewPresenter>();

            // The 2550 gain stage calibration step is registered beside the general one at the
            // next pair; both stay available, and which one is built depends on the interface a
            // caller asks for.
            this.Container.RegisterType<IWizardGainStageCalibration2550View, WizardGainStageCalibration2550View>();
            this.Container.RegisterType<
                IPresenter<IWizardGainStageCalibration2550View, ViewModels.WizardGainStageCalibration2550ViewModel>,
                WizardGainStageCalibration2550ViewPresenter>();

            this.Container.RegisterType<IWizardGainStageCalibrationView, WizardGainStageCalibrationView>();
            this.Container.RegisterType<
                IPresenter<IWizardGainStageCalibrationView, ViewModels.WizardGainStageCalibrationViewModel>,
                WizardGainStageCalibrationViewPresenter>();

            this.Container.RegisterType<IWizardMismatchCompensationView, WizardMismatchCompensationView>();
            this.Container.RegisterType<
                IPresenter<IWizardMismatchCompensationView, ViewModels.WizardMismatchCompensationViewModel>,
                WizardMismatchCompensationViewPresenter>();

            this.Container.RegisterType<IWizardOffsetCompensationView, WizardOffsetCompensationView>();
            this.Container.RegisterType<
                IPresenter<IWizardOffsetCompensationView, ViewModels.WizardOffsetCompensationViewModel>,
                WizardOffsetCompensationViewPresenter>();

            this.Container.RegisterType<IWizardTXCurrentSetupView, WizardTXCurrentSetupView>();
            this.Container.RegisterType<
                IPresenter<IWizardTXCurrentSetupView, ViewModels.WizardTXCurrentSetupViewModel>,
                WizardTXCurrentSetupViewPresenter>();

            this.Container.RegisterType<ILicenseInformationView, LicenseInformationView>();
            this.Container.RegisterType<
                IPresenter<ILicenseInformationView, ViewModels.LicenseInformationViewModel>,
                LicenseInformationViewPresenter>();

            // The two wizard hosts, general and 2550, mirror the split between the calibration
            // step views above.
            this.Container.RegisterType<ICalibrationWizardView, CalibrationWizardView> ();
            this.Container.RegisterType<IPresenter<ICalibrationWizardView, ViewModels.CalibrationWizardViewModel>,
                CalibrationWizardViewPresenter>();

            this.Container.RegisterType<ICalibrationWizard2550View, CalibrationWizard2550View>();
            this.Container.RegisterType<IPresenter<ICalibrationWizard2550View, ViewModels.CalibrationWizard2550ViewModel>,
               CalibrationWizard2550ViewPresenter>();

            // This view, along with the navigation, function, active device, menu banner and
            // status bar views registered below, is named again in the region placements at the
            // end of this method.
            this.Container.RegisterType<IRegionContainerView, RegionContainerView>();
            this.Container.RegisterType<IPresenter<IRegionContainerView, ViewModels.RegionContainerViewModel>, 
                RegionContainerViewPresenter>();

            this.Container.RegisterType<INavigationView, NavigationView>();
            this.Container.RegisterType<IPresenter<INavigationView, ViewModels.NavigationViewModel>, NavigationViewPresenter>();

            this.Container.RegisterType<IConfigureNavigationView, ConfigureNavigationView>();
            this.Container.RegisterType<IPresenter<IConfigureNavigationView, ViewModels.ConfigureNavigationViewModel>, ConfigureNavigationViewPresenter>();

            this.Container.RegisterType<IFunctionView, FunctionView>();
            this.Container.RegisterType<IPresenter<IFunctionView, ViewModels.FunctionViewModel>, FunctionViewPresenter>();

            this.Container.RegisterType<IActiveDeviceView, ActiveDeviceView>();
            this.Container.RegisterType<IPresenter<IActiveDeviceView, ViewModels.ActiveDeviceViewModel>, ActiveDeviceViewPresenter>();

            this.Container.RegisterType<IMainView, MainView>();
            this.Container.RegisterType<IPresenter<IMainView, ViewModels.MainViewModel>, MainViewPresenter>();

            this.Container.RegisterType<ICommandConsoleView, CommandConsoleView>();
            this.Container.RegisterType < IPresenter < ICommandConsoleView, ViewModels.CommandConsoleViewModel >, CommandConsoleViewPresenter>();

            this.Container.RegisterType<IMemoryEditView, MemoryEditView>();
            this.Container.RegisterType<IPresenter<IMemoryEditView, ViewModels.MemoryEditViewModel>, MemoryEditViewPresenter>();

            this.Container.RegisterType<IReferenceEncoderView, ReferenceEncoderView>();
            this.Container.RegisterType<IPresenter<IReferenceEncoderView, ViewModels.ReferenceEncoderViewModel>, ReferenceEncoderViewPresenter>();

            this.Container.RegisterType<IOutputView, OutputView>();
            // ContainerControlledLifetimeManager makes this presenter a singleton for this
            // container. The first resolve creates it and every later resolve returns that same
            // instance, so any state it holds carries over between uses, unlike the transient
            // presenters around it. The view itself is still registered without a lifetime
            // manager.
            this.Container.RegisterType<IPresenter<IOutputView, ViewModels.OutputViewModel>, OutputViewPresenter>(new ContainerControlledLifetimeManager());

            this.Container.RegisterType<IConfigureCoreView, ConfigureCoreView>();
            this.Container.RegisterType<IPresenter<IConfigureCoreView, ViewModels.ConfigureCoreViewModel>, ConfigureCoreViewPresenter>();

            this.Container.RegisterType<IMenuBannerView, MenuBannerView>();
            this.Container.RegisterType<IPresenter<IMenuBannerView, ViewModels.MenuBannerViewModel>, MenuBannerViewPresenter>();

            this.Container.RegisterType<IStatusbarView, StatusbarView>();
            this.Container.RegisterType<IPresenter<IStatusbarView, ViewModels.StatusbarViewModel>, StatusbarViewPresenter>();

            this.Container.RegisterType<IAboutWindowView, AboutWindowView>();
            this.Container.RegisterType<IPresenter<IAboutWindowView, ViewModels.AboutWindowViewModel>, AboutWindowViewPresenter>();

            this.Container.RegisterType<IUpdateDialogView, UpdateDialogView>();
            this.Container.RegisterType<IPresenter<IUpdateDialogView, ViewModels.UpdateDialogViewModel>, UpdateDialogViewPresenter>();

            this.Container.RegisterType<IContactSupportView, ContactSupportView>();
            this.Container.RegisterType<IPresenter<IContactSupportView, ViewModels.ContactSupportViewModel>, ContactSupportViewPresenter>();

            this.Container.RegisterType<IGainOffsetView, GainOffsetView>();
            // Shared the same way as the output presenter: one gain/offset presenter instance per
            // container.
            this.Container.RegisterType<IPresenter<IGainOffsetView, ViewModels.GainOffsetViewModel>, GainOffsetViewPresenter>(new ContainerControlledLifetimeManager());
            
            this.Container.RegisterType<IEnterPasswordView, EnterPasswordView>();
            this.Container.RegisterType<IPresenter<IEnterPasswordView, ViewModels.EnterPasswordViewModel>, EnterPasswordViewPresenter>();

            this.Container.RegisterType<IWriteMemoryView, WriteMemoryView>();
            this.Container.RegisterType<IPresenter<IWriteMemoryView, ViewModels.WriteMemoryViewModel>, WriteMemoryViewPresenter>();
            
            this.Container.RegisterType<ICommSettingsView, CommSettingsView>();
            this.Container.RegisterType<IPresenter<ICommSettingsView, ViewModels.CommSettingsViewModel>, CommSettingsViewPresenter>();
            
            this.Container.RegisterType<IModelOptionPopUpView, ModelOptionPopUpView>();
            this.Container.RegisterType<IPresenter<IModelOptionPopUpView, ViewModels.ModelOptionPopUpViewModel>, ModelOptionPopUpViewPresenter>();
          
            // Each call names a view interface, its view model and the target region as a plain
            // string. The compiler does not check these strings, so a region renamed elsewhere
            // must be renamed here too.
            _regionViewService.AddViewToRegion<Views.Interfaces.IRegionContainerView, RegionContainerViewModel>("ShellContentRegion");
            _regionViewService.AddViewToRegion<IFunctionView, FunctionViewModel>("FunctionRegion");
            _regionViewService.AddViewToRegion<IMenuBannerView, MenuBannerViewModel>("MenuBannerRegion");
            _regionViewService.AddViewToRegion<INavigationView, NavigationViewModel>("NavigationRegion");
            _regionViewService.AddViewToRegion<IActiveDeviceView, ActiveDeviceViewModel>("ActiveDeviceRegion");
            _regionViewService.AddViewToRegion<IStatusbarView, StatusbarViewModel>("StatusbarRegion");
        }
    }
}
