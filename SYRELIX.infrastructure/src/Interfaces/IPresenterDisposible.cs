namespace SYRELIX.infrastructure.Interfaces
{
    /// <summary>
    /// A presenter that can listen for Dispose requests.
    /// </summary>
    public interface IPresenterDisposible
    {
        void Dispose();

        /// <summary>
        /// Returns a bool, so a presenter can report whether the dispose request should be refused.
        /// </summary>
        bool CancelDispose();
    }
}
