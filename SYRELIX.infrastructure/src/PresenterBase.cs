using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Joins a view to a new view model: the presenter gets the view, creates the view model and
    /// makes it the view's DataContext.
    /// </summary>
    /// <typeparam name="TView">The view type.</typeparam>
    /// <typeparam name="TViewModel">The view model type.</typeparam>
    public abstract class PresenterBase<TView, TViewModel> : IPresenter<TView, TViewModel>
        where TView : IView
        where TViewModel : ViewModelBase, new()
    {
        protected PresenterBase(TView view)
        {
            Watcher.AssertNotNull(() => view);

            View = view;
            ViewModel = new TViewModel();
            View.DataContext = ViewModel;
        }

        /// <summary>
        /// The view this presenter drives.
        /// </summary>
        public TView View { get; private set; }

        /// <summary>
        /// The view model bound to the view.
        /// </summary>
        public TViewModel ViewModel { get; private set; }
    }
}
