using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// View model of the contact support window. The window shows fixed contact text, so there is
    /// nothing to bind.
    /// </summary>
    public class ContactSupportViewModel : ViewModelBase
    {
    }
}
