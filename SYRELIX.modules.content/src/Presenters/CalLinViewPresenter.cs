/*
 * Builds a calibration screen whose tabs and child presenters depend on the board's read file
 * name, and switches the displayed child view when a tab's command runs. The constructor publishes
 * the current view name, subscribes to password acceptance, then adds the Sweep and Linear
 * Interpolation tabs, each alongside its resolved presenter, for the listed board names. It gives
 * every tab one shared command and selects the sweep tab first. Tab positions double as indexes
 * into the presenter list, so the two lists must be filled in the same order. Clean empties the
 * presenter list and drops the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using SYRELIX.services.Events;


namespace SYRELIX.modules.content.Presenters
{
    public class CalLinViewPresenter : PresenterDisposibleBase<ICalLinView, CalLinViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;

        /// <summary>
        /// Child presenters in the same order as ViewModel.Tabs, so the presenter at index i
        /// supplies the view for the tab at index i.
        /// </summary>
        private List<IPresenter<IView, ViewModelBase>> _presenters;
        private readonly IUnityContainer _unityContainer;

        private readonly ILockedContentService _lockedContentService;

        public CalLinViewPresenter(ICalLinView view, IEventAggregator eventAggregator, ICommunicationService communicationService,
            ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService, 
            IBoardMemoryService boardMemoryService, IUnityContainer unityContainer, ILockedContentService lockedContentService)
            : base(view)
        {   
            // Every injected service is passed to Watcher.AssertNotNull as an expression before
            // any of them is stored or used.
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => unityContainer);
            Watcher.AssertNotNull(() => lockedContentService);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _unityContainer = unityContainer;
            _lockedContentService = lockedContentService;

            // Announces "CalLin" as the current view name each time this presenter is constructed.
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("CalLin");

            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(handlePasswordAccepted);


            // Tabs viewmodel  
            _presenters = new List<IPresenter<IView, ViewModelBase>>();

            // The null check must come before the ToUpper calls. When the name is null or not one
            // of the listed boards, no tabs or presenters are added and no view is selected.
            if (_boardMemoryService.ReadFileName != null)
            {
                // Only these board types get the Sweep and Linear Interpolation views
                if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID520X" ||
                    _boardMemoryService.ReadFileName.ToUpper() == "ZMID5200" ||
                    _boardMemoryService.ReadFileName.ToUpper() == "ZMID5201" ||
                    _boardMemoryService.ReadFileName.ToUpper() == "ZMID5202" ||
                    _boardMemoryService.ReadFileName.ToUpper() == "ZMID5203")
                {
                    // The tab's Number, here "SweepCalibrationView", is the id that ChangeToView
                    // looks for. Each tab is added just before its presenter so the indexes of the
                    // two lists stay aligned.
                    ViewModel.Tabs.Add(new TabsViewModel("SweepCalibrationView",
                        _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.SweepCalibration"),
                        _localizationService.GetResourceString(
                            "CalibrationView.NavigationButton.Content.SweepCalibration.Tooltip")));
                    _presenters.Add(
                        _unityContainer.Resolve<IPresenter<ISweepCalibrationView, SweepCalibrationViewModel>>());

                    ViewModel.Tabs.Add(new TabsViewModel("LinearInterpolationView",
                        _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.LinearInterpolation"),
                        _localizationService.GetResourceString(
                            "CalibrationView.NavigationButton.Content.LinearInterpolation.Tooltip")));
                    _presenters.Add(_unityContainer.Resolve<IPresenter<ILinearInterpolationView, LinearInterpolationViewModel>>());
                }
            }

          
            
            
            // A single command instance serves all tabs. ChangeToView receives its parameter and
            // treats that parameter's string form as the tab id.
            DelegateCommand<object> changeViewCommand = new DelegateCommand<object>(ChangeToView);
            for (int i = 0; i < ViewModel.Tabs.Count; i++)
            {
                ViewModel.Tabs.ElementAt(i).Command = changeViewCommand;
            }

            // Start with sweep
            if (_presenters.Count > 0)
            {
                // Sweep is the first tab added, so this selects index 0 and shows the first
                // presenter's view.
                ChangeToView("SweepCalibrationView");
            }
        }


        private void handlePasswordAccepted(string nothing)
        {
        }



    
        /// <summary>
        /// A linear scan keeps the last tab whose Number equals the id's string form. For
        /// "LinearInterpolationView" it finds index 1 and shows the second presenter's view. An
        /// unknown id leaves num at -1, and then nothing is published or changed.
        /// </summary>
        private void ChangeToView(object tabId)
        {
            int num = -1;
            for (int i = 0; i < ViewModel.Tabs.Count(); i++)
            {
                if (ViewModel.Tabs[i].Number == tabId.ToString())
                {
                    num = i;
                }
            }


            if (num >= 0)
            {
                _eventAggregator.GetEvent<ChangeViewEvent>().Publish(tabId.ToString());
                ViewModel.CurrentCalibrationView = _presenters.ElementAt(num).View;
                ViewModel.Tabs.ElementAt(num).IsChecked = true;
                // Because IsEnabled is set to the inverse of IsChecked, the selected tab is
                // disabled and cannot be pressed again while it is active.
                ViewModel.Tabs.ElementAt(num).IsEnabled = !ViewModel.Tabs.ElementAt(num).IsChecked;
                ReleaseAllOtherCheckedToggleButtons(tabId);
            }
        }

        private void ReleaseAllOtherCheckedToggleButtons(object button)
        {
            for (int i = 0; i < ViewModel.Tabs.Count; i++)
            {
                // The parameter is read with "as string", and every tab whose Number differs from
                // it is unchecked and re-enabled.
                string number = button as string;
                if (number != ViewModel.Tabs.ElementAt(i).Number)
                {
                    ViewModel.Tabs.ElementAt(i).IsChecked = false;
                    ViewModel.Tabs.ElementAt(i).IsEnabled = !ViewModel.Tabs.ElementAt(i).IsChecked;
                }
            }
        }


        /// <summary>
        /// Runs as the presenter's cleanup step. It empties the child presenter list and
        /// unsubscribes the same handler that the constructor registered.
        /// </summary>
        protected override void Clean()
        {
            _presenters.Clear();
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Unsubscribe(handlePasswordAccepted);
        }
    }
}
