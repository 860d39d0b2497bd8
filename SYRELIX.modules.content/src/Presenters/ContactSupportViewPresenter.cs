/*
 * Presenter that binds an IContactSupportView to a ContactSupportViewModel through the shared base
 * class and adds no commands, subscriptions or cleanup of its own.
 */
using SYRELIX.infrastructure;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    public class ContactSupportViewPresenter : PresenterDisposibleBase<IContactSupportView, ContactSupportViewModel>
    {

        public ContactSupportViewPresenter(IContactSupportView view) : base(view)
        {
        }

        protected override void Clean()
        {
        }
    }
}
