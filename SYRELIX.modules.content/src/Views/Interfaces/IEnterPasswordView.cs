using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Views.Interfaces
{
    /// <summary>
    /// Marker interface of the EnterPasswordView: the container maps it to the concrete view, and its presenter
    /// reaches the view only through IView.DataContext.
    /// </summary>
    public interface IEnterPasswordView : IView
    {
    }
}
