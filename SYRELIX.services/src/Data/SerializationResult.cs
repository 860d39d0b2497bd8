namespace SYRELIX.services.Data
{
    /// <summary>
    /// Outcome of saving or loading a settings file; ErrorMessage is null on success.
    /// </summary>
    public class SerializationResult
    {
        public SerializationResult(bool success, string errorMessage)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }

        public bool Success { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
