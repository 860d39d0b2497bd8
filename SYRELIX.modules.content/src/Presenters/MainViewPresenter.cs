/*
 * Builds the content area's main screen from two child screens, resolved from the Unity container:
 * the output presenter's view goes into the view model's top slot and the gain/offset presenter's
 * view into the bottom slot. The constructor asserts its services are non-null before storing
 * them. Clean empties both slots again.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;
using Unity;
using System.Collections.Generic;
using System.Linq;

namespace SYRELIX.modules.content.Presenters
{
    public class MainViewPresenter : PresenterDisposibleBase<IMainView, MainViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IUnityContainer _unityContainer;
        private readonly ISettingsService _settingsService;
        private readonly IManager _manager;
        private List<IPresenter<IView, ViewModelBase>> _presenters;

        public MainViewPresenter(IMainView view,
                                 IEventAggregator eventAggregator,
                                 ILocalizationService localizationService,
                                 IUnityContainer unityContainer,
                                 IPresenter<IOutputView, OutputViewModel> presenter,
                                 IBoardMemoryService boardMemoryService,
                                 ISettingsService settingsService,
                                 IManager manager)
            : base(view)
        { 
            // All six services are asserted before any field is assigned.
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => unityContainer);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => settingsService);
            Watcher.AssertNotNull(() => manager);

            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _boardMemoryService = boardMemoryService;
            _unityContainer = unityContainer;
            _settingsService = settingsService;
            _manager = manager;

            // The list order matters: index 0 feeds TopView and index 1 feeds BottomView, so the
            // ElementAt lookups below depend on the order of these adds.
            _presenters = new List<IPresenter<IView, ViewModelBase>>{
                unityContainer.Resolve<IPresenter<IOutputView, OutputViewModel>>()
            };
            ViewModel.TopView = _presenters.ElementAt(0).View;

            // This is added only after TopView is set, so ElementAt(1) refers to this gain/offset
            // presenter.
            _presenters.Add(unityContainer.Resolve<IPresenter<IGainOffsetView, GainOffsetViewModel>>());
            ViewModel.BottomView = _presenters.ElementAt(1).View;

           

            bool detectMode = _settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200;
        }

        protected override void Clean()
        {
            // The output and gain/offset views belong to single presenters that other screens
            // show too; a view can have only one parent, so this screen lets go of them.
            ViewModel.TopView = null;
            ViewModel.BottomView = null;
        }
    }
}
