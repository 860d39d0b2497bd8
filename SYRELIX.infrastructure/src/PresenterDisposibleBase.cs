using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// A presenter that releases what it holds (event subscriptions, handlers) when its view leaves
    /// a region.
    /// </summary>
    /// <typeparam name="TView">The view type.</typeparam>
    /// <typeparam name="TViewModel">The view model type.</typeparam>
    public abstract class PresenterDisposibleBase<TView, TViewModel> : PresenterBase<TView, TViewModel>, IPresenterDisposible
        where TView : IView
        where TViewModel : ViewModelBase, new()
    {
        protected PresenterDisposibleBase(TView view)
            : base(view)
        {
        }

        /// <summary>
        /// Releases the presenter's subscriptions and handlers.
        /// </summary>
        protected abstract void Clean();

        #region IPresenterDisposible Members

        public void Dispose()
        {
            Clean();
        }

        /// <summary>
        /// A presenter never refuses to be disposed unless it overrides this.
        /// </summary>
        public virtual bool CancelDispose()
        {
            return false;
        }

        #endregion
    }
}
