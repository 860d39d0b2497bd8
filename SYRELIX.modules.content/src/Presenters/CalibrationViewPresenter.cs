/*
 * Builds the calibration screen as a row of tabs, each paired by position with a sub-presenter
 * resolved from the Unity container. The constructor announces the current view, subscribes to
 * password acceptance and adds tabs only when the board memory's read file name matches one of
 * five identifiers: an amplitude offset tab if any register is named "Coil_offset", then output
 * config and CalLin tabs. All tabs share one command that calls ChangeToView, which publishes the
 * change, shows the matching presenter's view and leaves exactly that tab checked. Clean clears
 * the presenters and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    public class CalibrationViewPresenter : PresenterDisposibleBase<ICalibrationView, CalibrationViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IUnityContainer _unityContainer;
        private readonly ILockedContentService _lockedContentService;
        /// <summary>
        /// Index i here belongs to tab i in ViewModel.Tabs; ChangeToView looks up the presenter by
        /// the tab's index, so every tab must be added together with its presenter, in the same
        /// order.
        /// </summary>
        private List<IPresenter<IView, ViewModelBase>> _presenters;
        
        public CalibrationViewPresenter(
            ICalibrationView view, 
            IEventAggregator eventAggregator,
            ICommunicationService communicationService, 
            ILoggerService loggerService, 
            IDialogService dialogService,
            ILocalizationService localizationService,
            IBoardMemoryService boardMemoryService,
            IUnityContainer unityContainer,
            ILockedContentService lockedContentService)
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator,
                                  () => communicationService,
                                  () => loggerService,
                                  () => dialogService,
                                  () => localizationService,
                                  () => boardMemoryService,
                                  () => unityContainer,
                                  () => lockedContentService);
            
            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _unityContainer = unityContainer;
            _lockedContentService = lockedContentService;
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("Calibration");
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(handlePasswordAccepted);
            _presenters = new List<IPresenter<IView, ViewModelBase>>();

           // The null check comes first so ToUpper cannot fail; upper-casing makes the match
           // case-insensitive. For any other name no tabs or presenters are added and nothing is
           // selected below.
           if(_boardMemoryService.ReadFileName !=null && (_boardMemoryService.ReadFileName.ToUpper() == "ZMID520X" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5200" ||
                _boardMemoryService.ReadFileName.ToUpper() == "ZMID5201" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5202" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5203"))
            {
                // At most one amplitude offset tab is added: break leaves the register loop, and
                // pushing memory past Count ends the outer loop, even if several memory types hold
                // a "Coil_offset" register.
                for (int memory = 0; memory < _boardMemoryService.ReadFileMemoryTypes.Count; memory++)
                {
                    for (int i = 0; i < (_boardMemoryService.ReadFileMemoryTypes[memory].Registers.Count); i++)
                    {
                        if (_boardMemoryService.ReadFileMemoryTypes[memory].Registers[i].Name == "Coil_offset")
                        {
                            ViewModel.Tabs.Add(new TabsViewModel("AmplitudeOffsetVew", _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.AmplitudeOffset"), _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.AmplitudeOffset.Tooltip")));
                            _presenters.Add(_unityContainer.Resolve<IPresenter<IAmplitudeOffsetView, AmplitudeOffsetViewModel>>());
                            memory = _boardMemoryService.ReadFileMemoryTypes.Count + 1;
                            break;
                        }
                    }
                }
                // These two tabs are always added for a matching file, so their indices are 1 and
                // 2 after an amplitude offset tab, or 0 and 1 without one.
                ViewModel.Tabs.Add(new TabsViewModel("OutputConfigView", _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.OutputConfig"), _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.OutputConfig.Tooltip")));
                _presenters.Add(_unityContainer.Resolve<IPresenter<IOutputConfigView, OutputConfigViewModel>>());

                ViewModel.Tabs.Add(new TabsViewModel("CalLinView", _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.CalLin"), _localizationService.GetResourceString("CalibrationView.NavigationButton.Content.CalLin.Tooltip")));
                _presenters.Add(_unityContainer.Resolve<IPresenter<ICalLinView, CalLinViewModel>>()); 
            }
            // The command parameter is the tab's Number string, which ChangeToView uses to find
            // the tab.
            var delegateCommand = new DelegateCommand<object>(ChangeToView);
            for (int i = 0; i < ViewModel.Tabs.Count; i++)
            {
                ViewModel.Tabs.ElementAt(i).Command = delegateCommand;
            }
            // If no "Coil_offset" register was found, "AmplitudeOffsetVew" matches no tab, so
            // ChangeToView finds index -1 and nothing starts selected.
            if (_presenters.Count > 0)
                ChangeToView("AmplitudeOffsetVew");
        }
       
        private void handlePasswordAccepted(string nothing)
        {

        }
        private void ChangeToView(object tabId)
        {
            // The loop does not stop at a match, so if two tabs share a Number the last one wins;
            // -1 means the identifier is unknown and the call does nothing.
            int indexToChange = -1;
            for (int nr = 0; nr < ViewModel.Tabs.Count(); nr++)
                if (ViewModel.Tabs[nr].Number == tabId.ToString())
                    indexToChange = nr;
            if (indexToChange >= 0)
            {
                // Listeners get the change event before the displayed view is swapped.
                _eventAggregator.GetEvent<ChangeViewEvent>().Publish(tabId.ToString());

                ViewModel.CurrentCalibrationView = _presenters.ElementAt(indexToChange).View;
                ViewModel.Tabs.ElementAt(indexToChange).IsChecked = true;
                // The checked tab is disabled so it cannot be pressed again; it is re-enabled when
                // another tab is chosen.
                ViewModel.Tabs.ElementAt(indexToChange).IsEnabled = !(ViewModel.Tabs.ElementAt(indexToChange).IsChecked);
                ReleaseAllOtherCheckedToggleButtons(tabId);
            }
        }
        private void ReleaseAllOtherCheckedToggleButtons(object button)
        {
            for (int nr = 0; nr < ViewModel.Tabs.Count; nr++)
                if ((string)button!= ViewModel.Tabs.ElementAt(nr).Number)
                {
                    ViewModel.Tabs.ElementAt(nr).IsChecked = false;
                    ViewModel.Tabs.ElementAt(nr).IsEnabled = !(ViewModel.Tabs.ElementAt(nr).IsChecked);
                }
      
        }
        /// <summary>
        /// Clearing the list drops the references to the sub-presenters, and unsubscribing stops
        /// further password events from reaching this presenter.
        /// </summary>
        protected override void Clean()
        {
            _presenters.Clear();
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Unsubscribe(handlePasswordAccepted);
        }
    }
}
