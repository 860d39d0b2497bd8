namespace SYRELIX.infrastructure.Interfaces
{
    /// <summary>
    /// An interface that any View needs to use
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Settable here so a presenter can attach the view model without knowing the concrete view
        /// type.
        /// </summary>
        object DataContext { get; set; }
    }
}
