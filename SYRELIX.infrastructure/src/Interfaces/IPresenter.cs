namespace SYRELIX.infrastructure.Interfaces
{
    /// <summary>
    /// Provides access to the view and view model instances.
    /// </summary>
    /// <typeparam name="TViewModel">The view model type.</typeparam>
    /// <typeparam name="TView">The view type.</typeparam>
    public interface IPresenter<out TView, out TViewModel> where TView : IView where TViewModel : ViewModelBase
    {
        /// <summary>
        /// Covariant out parameters let a presenter of derived view types be used where base IView
        /// and ViewModelBase types are expected.
        /// </summary>
        TView View { get; }
        TViewModel ViewModel { get; }
    }
}
