using Microsoft.Practices.Prism.ViewModel;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Base class of every view model: change notification by name or by property expression.
    /// </summary>
    public abstract class ViewModelBase : NotificationObject
    {
    }
}
