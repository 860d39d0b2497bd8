/*
 * Feeds the status bar. It shows the session device name, turns ShowStatusMessageEvent text into
 * either a progress percentage or a status message, and sets the authorization mode from the lock
 * level on password events. DisconnectEvent reuses the password handler, and a "disconnect"
 * payload switches authorized mode off. Clean removes all three subscriptions.
 */
using System.Linq.Expressions;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    using SYRELIX.infrastructure;

    public class StatusbarViewPresenter : PresenterDisposibleBase<IStatusbarView, StatusbarViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockedContentService _lockedContentService;
        private readonly ISettingsService _settingsService;

        public StatusbarViewPresenter(IStatusbarView view, IEventAggregator eventAggregator, ILockedContentService lockedContentService, ISettingsService settingsService)
            :base(view)
        {
            Watcher.AssertNotNull(
                () => eventAggregator,
                () => lockedContentService,
                () => settingsService);

            _eventAggregator = eventAggregator;
            _lockedContentService = lockedContentService;
            _settingsService = settingsService;

            // Visibility is held as the name of a WPF Visibility value, "Collapsed" or "Visible".
            ViewModel.IsProgressBarVisible = "Collapsed";
            
            // The device name is read once here, so later changes to the session settings do not
            // reach the status bar.
            ViewModel.DeviceName = settingsService.CurrentSettings.SessionSettings.DeviceName;

            eventAggregator.GetEvent<ShowStatusMessageEvent>().Subscribe(DisplayStatusMessage);
            eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(HandlePasswordAcceptedEvent);
            eventAggregator.GetEvent<DisconnectEvent>().Subscribe(HandlePasswordAcceptedEvent);
        }

        private void HandleProgressBarVisibility(bool isVisible)
        {
            var vis = isVisible ? "Visible" : "Collapsed";
            ViewModel.IsProgressBarVisible = vis;
        }

        private void HandlePasswordAcceptedEvent(string inputString)
        {
            if (inputString == "disconnect")
            {
                ViewModel.AuthorizedModeOn = false;
                return;
            }
            // A level of 1 shows "Authorized Mode" and 2 shows "Expert Mode". Any other level
            // leaves Mode unchanged, and level 0 turns authorized mode off while Mode keeps its
            // last text.
            ViewModel.AuthorizedModeOn = _lockedContentService.Unlocked > 0;
            if (_lockedContentService.Unlocked == 1)
            {
                ViewModel.Mode = "Authorized Mode";
            }
            else if(_lockedContentService.Unlocked == 2)
            {
                ViewModel.Mode = "Expert Mode";
            }
        }

        private void DisplayStatusMessage(string message)
        {
            // A message starting with "[" is treated as progress. "[42] Writing" sets
            // ProgressPercent to 42. Non-numeric text such as "[ab]" fails TryParse and gives 0.
            // Without a "]", IndexOf returns -1, Substring throws, and the whole message is shown
            // as status text.
            if (message.StartsWith("["))
            {
                try
                {
                    var prc = 0;
                    int.TryParse(message.Substring(1, message.IndexOf("]") - 1), out prc);
                    ViewModel.ProgressPercent = prc;
                }
                catch 
                {
                    ViewModel.StatusMessage = message;
                }
            }
            else
            {
                ViewModel.StatusMessage = message;
            }
        }

        protected override void Clean()
        {
            _eventAggregator.GetEvent<ShowStatusMessageEvent>().Unsubscribe(DisplayStatusMessage);
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Unsubscribe(HandlePasswordAcceptedEvent);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(HandlePasswordAcceptedEvent);
        }
    }
}
