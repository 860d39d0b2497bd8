namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Runs console commands from a script file in the background, or one command at a time.
    /// </summary>
    public interface IExecuteScriptService
    {
        /// <summary>
        /// Starts running the file line by line; the results arrive through
        /// ScriptPartialResultEvent and ScriptExecutingFinishedEvent.
        /// </summary>
        void ExecuteScript(string pathToScript);

        /// <summary>
        /// Returns the command and its result in the script output format.
        /// </summary>
        string ExecuteSingleCommand(string command);
    }
}
