using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.services
{
  /// <summary>
  /// Routes notices by severity: every notice is logged (errors to the error log), a status bar
  /// entry is also published on ShowStatusMessageEvent, and a message box entry is also shown in a
  /// box the user must acknowledge.
  /// </summary>
  public class MessageService : IMessageService
  {
    #region - Members -

    private readonly IEventAggregator _eventAggregator;
    private readonly ILoggerService _loggerService;
    private readonly IDialogService _dialogService;

    #endregion

    #region - Constructors -

    public MessageService(IEventAggregator eventAggregator, ILoggerService loggerService, IDialogService dialogService)
    {
      Watcher.AssertNotNull(() => eventAggregator, () => loggerService, () => dialogService);

      _eventAggregator = eventAggregator;
      _loggerService = loggerService;
      _dialogService = dialogService;
    }

    #endregion

    #region - Implements IMessageService -

    public void ShowInformation(string message, SeverityEnum severity = SeverityEnum.StatusbarEntry, bool isError = false)
    {
      _loggerService.LogData(message, null, isError ? LogDestination.Error : LogDestination.Normal);

      switch (severity)
      {
        case SeverityEnum.StatusbarEntry:
          _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish(message);
          break;
        case SeverityEnum.MessageBox:
          _dialogService.ShowMessageBox(message, isError ? "Error" : "Information", DialogMessageBoxButton.Ok);
          break;
      }
    }

    /// <summary>
    /// An error message wins over the success message; either is shown with its own severity and
    /// tagged with the source of the response.
    /// </summary>
    public void ProcessResponse(ResponseInformation responseInformation)
    {
      string source = string.IsNullOrEmpty(responseInformation.MessageSource) ? "" : responseInformation.MessageSource + ": ";

      if (!string.IsNullOrEmpty(responseInformation.ErrorMessage))
      {
        ShowInformation(source + responseInformation.ErrorMessage, responseInformation.ErrorSeverity, true);
      }
      else if (!string.IsNullOrEmpty(responseInformation.SuccessMessage))
      {
        ShowInformation(source + responseInformation.SuccessMessage, responseInformation.SuccessSeverity, false);
      }
    }

    public bool ShowConfirmationMessage(string message, string caption)
    {
      return _dialogService.ShowMessageBox(message, caption, DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes;
    }

    #endregion
  }
}
