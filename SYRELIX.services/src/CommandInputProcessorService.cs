using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Interfaces;
using System.Diagnostics;

namespace SYRELIX.services
{
    /// <summary>
    /// CommandInputProcessorService which maps a string to an icommand
    /// </summary>
    public class CommandInputProcessorService : ICommandInputProcessorService
    {
        /// <summary>
        /// Communication service instance for inter-process communication
        /// </summary>
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Localization service instance for logging
        /// </summary>
        private readonly ILocalizationService _localizationService;

        /// <summary>
        /// CommandInputProcessorService constructor
        /// </summary>
        /// <param name="communicationService">CommunicationService instance</param>
        /// <param name="localizationService">LocalizationService instance for logging purpose</param>
        /// <param name="messageService">A shared message service instance</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="communicationService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="messageService"/> is <see langword="null"/>.
        /// Thrown when <paramref name="localizationService"/> is <see langword="null"/>.
        /// </exception>
        public CommandInputProcessorService(ICommunicationService communicationService, ILocalizationService localizationService, IMessageService messageService)
        {
            Watcher.AssertNotNull(() => communicationService, () => messageService, () => localizationService);
            _communicationService = communicationService;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Processes a single command
        /// Converts to UpperCase
        /// </summary>
        /// <param name="command">The command to be processed</param>
        /// <returns>the result to the command/// </returns>
        public string ProcessSingleCommand(string command)
        {   
            //transform commands to upper case
            command = command.ToUpper();
            //direct all commands to single command processor
            return CommandProcessor(command);
        }

        /// <summary>
        /// Processes a single command line routine
        /// </summary>
        /// <param name="command">The command to be processed</param>
        /// <returns>The result of the single command</returns>
        private string CommandProcessor(string command)
        {
            //process result list for logging purpose
            var result = new ResponseInformation();
            // Frame 1 is the method that called CommandProcessor, normally ProcessSingleCommand,
            // unless the JIT inlines it.
            result.MessageSource = new StackTrace().GetFrame(1).GetMethod().Name;
            result.SuccessSeverity = SeverityEnum.Severity1;
            result.SuccessMessage = _localizationService.GetResourceString("CommandInputProcessorService.CommandProcessor.SingleCommand");

            //execute the single command and return result text
            var commandProcessResult = _communicationService.ExecuteSingleCommand(command);
            // Only the exact, case-sensitive string "OK" counts as accepted. Any other text,
            // including an error message, is passed back as the result, and no response is
            // fetched.
            if (commandProcessResult != "OK")
            {
                return commandProcessResult;
            }
            // The response is read only after the command was accepted.
            return _communicationService.GetResponseOfSingleCommand(true);
        }
    }
}
