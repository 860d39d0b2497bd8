using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// View model of the about window. The window shows fixed content, so there is nothing to bind.
    /// </summary>
    public class AboutWindowViewModel : ViewModelBase
    {
    }
}
