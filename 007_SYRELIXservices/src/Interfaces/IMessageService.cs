using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Shows messages to the user and turns response results into notices.
    /// </summary>
    public interface IMessageService
    {
        void ShowInformation(string message, SeverityEnum severity, bool isError);

        void ProcessResponse(ResponseInformation responseInformation);

        /// <summary>
        /// True when the user confirms.
        /// </summary>
        bool ShowConfirmationMessage(string message, string caption);
    }
}
