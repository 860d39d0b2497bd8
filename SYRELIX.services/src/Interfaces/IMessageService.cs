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
        /// <summary>
        /// Without a severity the message goes to the status bar; isError sends it to the error
        /// log.
        /// </summary>
        void ShowInformation(string message, SeverityEnum severity = SeverityEnum.StatusbarEntry, bool isError = false);

        void ProcessResponse(ResponseInformation responseInformation);

        /// <summary>
        /// True when the user confirms.
        /// </summary>
        bool ShowConfirmationMessage(string message, string caption);
    }
}
