using System;
using System.Collections.Specialized;
using System.Linq;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Binds ConfigureNavigationViewModel and IConfigureNavigationView.
    ///
    /// Handles the loading of the IConfigureCoreView.
    /// Handles the user actions in the IConfigureNavigationView.
    /// Presenter should listen for events coming from View.
    /// </summary>
    // ReSharper disable UnusedMember.Local
    public class ConfigureNavigationViewPresenter : PresenterDisposibleBase<IConfigureNavigationView,
                                                            ConfigureNavigationViewModel>
    {
        private readonly IEventAggregator _eventAggregator; // used to publish events
        private readonly IBoardMemoryService _boardMemoryService;  // used to interface with the Configure class
        private readonly IPresenter<IConfigureCoreView, ConfigureCoreViewModel> _presenter;
        private readonly IManager _manager;  // holds settings

        /// <summary>
        /// Presents ConfigureNavigationViewModel with using IConfigureNavigationView.
        /// </summary>
        /// <param name="view">ConfigureNavigationView object.</param>
        /// <param name="eventAggregator">IEventAggregator instance to be used by the presenter.</param>
        /// <param name="presenter">Presenter to be used in conjuction with the navigation view.</param>
        /// <param name="boardMemoryService"> BoardMemoryService instance to be used by the presenter.</param>
        /// <param name="manager"> IManager instance to be used by the presenter.</param>
        public ConfigureNavigationViewPresenter(IConfigureNavigationView view, IEventAggregator eventAggregator, IPresenter<IConfigureCoreView, ConfigureCoreViewModel> presenter,
                                                IBoardMemoryService boardMemoryService, IManager manager) : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => boardMemoryService);

            _eventAggregator = eventAggregator;
            _boardMemoryService = boardMemoryService;
            _presenter = presenter;
            _manager = manager;

            // Tabs are rebuilt on every change to ReadFileTabs, and once here so that tabs already
            // present at construction are shown.
            _boardMemoryService.ReadFileTabs.CollectionChanged += InitilizeTabs;
            InitilizeTabs(null, null); // call for first time
        }

        /// <summary> 
        /// Creates the tabs using the XML or the Default tab information coming from the IBoardMemoryService 
        /// First tab content is the Overview created via this presenter and this view 
        /// Other tabs are retrieved from the Configure from the board file Xml or the Default 
        /// </summary> 
        /// <param name="sender">CollectionChanged event sender.</param>
        /// <param name="e">CollectionChanged event data</param>
        private void InitilizeTabs(object sender, NotifyCollectionChangedEventArgs e)
        {
            // get the newly created tabs from the boardMemoryService
            ViewModel.Tabs = _boardMemoryService.ReadFileTabs;

            // To all Tabs add an action when clicked
            var command = new DelegateCommand<object>(ChangeToView);
            for (int i = 0; i < ViewModel.Tabs.Count; i++)
            {
                ViewModel.Tabs[i].Command = command;
            }

            // change to the last checked tab of the loaded Cfg file
            if (ViewModel.Tabs.Count > 0)
            {
                // ConfigureLastTab is matched against the tab Number strings. If nothing matches,
                // ChangeToView falls back to the first tab.
                ChangeToView(_manager.Settings.SessionSettings.ConfigureLastTab.ToString());
            }

            // initialize the content of the tabs
            ViewModel.CurrentConfigView = _presenter.View;
        }

        /// <summary> 
        /// Changes the current tab content view 
        /// </summary> 
        /// <param name="tabNumber">The tab number.</param>
        private void ChangeToView(object tabNumber)
        {
            // Falls back to the first tab when no Number matches, and returns early when there are
            // no tabs at all.
            var tabFound = ViewModel.Tabs.FirstOrDefault(t => t.Number == (string)tabNumber) ??
                           ViewModel.Tabs.FirstOrDefault();

            // This can happen when there are zero tabs defined
            if (tabFound == null)
            {
                return;
            }

            int index = ViewModel.Tabs.IndexOf(tabFound);

            // notify board of current tab in view port
            _eventAggregator.GetEvent<CurrentConfigureViewEvent>().Publish(Convert.ToUInt32(tabFound.Number));

            // IsChecked property does not work outside control, so apply it here and disable enable propertyies
            ViewModel.Tabs[index].IsChecked = true; // this will disable further clicks

            // set IsEnable to oposite since it should be disabled for currect viewport
            ViewModel.Tabs[index].IsEnabled = !ViewModel.Tabs[index].IsChecked;


            // release all other IsChecked button
            ReleaseAllOtherCheckedToggleButtons(tabFound.Number);
        }

        /// <summary> 
        /// Chanches the Configure button number to Enabled 
        /// </summary> 
        /// <param name="button">Current view button.</param>
        private void ReleaseAllOtherCheckedToggleButtons(object button)
        {
            for (int i = 0; i < ViewModel.Tabs.Count; i++)
            {
                if ((string)button != ViewModel.Tabs[i].Number)
                {
                    ViewModel.Tabs[i].IsChecked = false;
                    ViewModel.Tabs[i].IsEnabled = !ViewModel.Tabs[i].IsChecked;
                }
            }
        }

        /// <summary>
        ///  Just the example of the clean when this view is removed that this is subscribes for the events that are cleaened
        ///  The dispose method called after cleaning
        /// </summary>
        protected override void Clean()
        {
            // The inner core presenter is disposed together with this one, because this presenter
            // holds and shows its view.
            _boardMemoryService.ReadFileTabs.CollectionChanged -= InitilizeTabs;
            (_presenter as IPresenterDisposible)?.Dispose();
        }
    }
    // ReSharper restore UnusedMember.Local
}
