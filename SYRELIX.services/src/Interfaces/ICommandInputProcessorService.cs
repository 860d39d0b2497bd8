namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Turns one typed console command into the chip's answer.
    /// </summary>
    public interface ICommandInputProcessorService
    {
        /// <summary>
        /// Sends the command (upper-cased) and returns the chip's response, or the error text when
        /// the command was not accepted.
        /// </summary>
        string ProcessSingleCommand(string command);
    }
}
