using SYRELIX.infrastructure;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Presenter of the about window, opened from the help menu. It has no logic of its own; the
    /// view and view model come entirely from the base class.
    /// </summary>
    public class AboutWindowViewPresenter : PresenterDisposibleBase<IAboutWindowView, AboutWindowViewModel>
    {

        public AboutWindowViewPresenter(IAboutWindowView view) : base(view)
        {
        }

        protected override void Clean()
        {
        }
    }
}
