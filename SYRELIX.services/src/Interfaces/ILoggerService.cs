/*
 * Writes log text to a LogDestination, optionally to the caller's own file path. It also writes
 * dashes, data in arrow brackets, and CSV headers and footers.
 */
using SYRELIX.services.Enums;

namespace SYRELIX.services.Interfaces
{
    public interface ILoggerService
    {
        void LogData(string data, string logDescription = null, LogDestination destination = LogDestination.Normal, string customPathToFile = null);

        void WriteDashes();

        void SurroundDataWithArrowBrackets(string data);

        void WriteCSVHeader(string fileName, string memoryDump, string csvHeader);

        void WriteCSVFooter(string fileName);
    }
}
