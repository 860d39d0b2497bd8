using System;
using System.IO;
using SYRELIX.services.Enums;
using SYRELIX.services.Interfaces;

namespace SYRELIX.services
{
  /// <summary>
  /// Appends time-stamped entries to the communication, error and calibration log files in the
  /// folder LogfileViewerService opens, or to a file the caller names, and writes the header and
  /// footer of measurement CSV files.
  /// </summary>
  public class LoggerService : ILoggerService
  {
    #region - Members -

    private static readonly string Dashes = new string('-', 80);

    private readonly object _lock = new object();

    #endregion

    #region - Implements ILoggerService -

    public void LogData(string data, string logDescription = null, LogDestination destination = LogDestination.Normal, string customPathToFile = null)
    {
      string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | "
                    + (string.IsNullOrEmpty(logDescription) ? "" : logDescription + " | ") + data;

      if (destination == LogDestination.Both)
      {
        AppendLine(GetPath(LogDestination.Normal, null), line);
        destination = LogDestination.Calibration;
      }
      AppendLine(GetPath(destination, customPathToFile), line);
    }

    public void WriteDashes()
    {
      AppendLine(GetPath(LogDestination.Normal, null), Dashes);
    }

    public void SurroundDataWithArrowBrackets(string data)
    {
      AppendLine(GetPath(LogDestination.Normal, null), ">>> " + data + " <<<");
    }

    /// <summary>
    /// Starts the CSV file anew: the start time, the chip memory at the start of the measurement
    /// (when there is one), then the column header row.
    /// </summary>
    public void WriteCSVHeader(string fileName, string memoryDump, string csvHeader)
    {
      lock (_lock)
      {
        CreateFolder(fileName);
        using (var writer = new StreamWriter(fileName, false))
        {
          writer.WriteLine("Start: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
          if (!string.IsNullOrEmpty(memoryDump))
          {
            writer.WriteLine(memoryDump);
          }
          writer.WriteLine(csvHeader);
        }
      }
    }

    /// <summary>
    /// Closes the rows of the CSV file with the end time.
    /// </summary>
    public void WriteCSVFooter(string fileName)
    {
      AppendLine(fileName, "End: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    #endregion

    #region - Private methods -

    /// <summary>
    /// The log files lie in %APPDATA%\Elmerex\IPS2550\Logs, where LogfileViewerService looks for
    /// them; Custom takes the caller's file.
    /// </summary>
    private static string GetPath(LogDestination destination, string customPathToFile)
    {
      string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elmerex", "IPS2550", "Logs");

      switch (destination)
      {
        case LogDestination.Error:
          return Path.Combine(folder, "errorLogfile.txt");
        case LogDestination.Calibration:
          return Path.Combine(folder, "calibrationLogfile.txt");
        case LogDestination.Custom:
          return customPathToFile;
        default:
          return Path.Combine(folder, "logfile.txt");
      }
    }

    /// <summary>
    /// Logging never throws into the caller: an entry that cannot be written (no path, file
    /// locked) is dropped.
    /// </summary>
    private void AppendLine(string path, string line)
    {
      if (string.IsNullOrEmpty(path))
        return;

      try
      {
        lock (_lock)
        {
          CreateFolder(path);
          File.AppendAllText(path, line + Environment.NewLine);
        }
      }
      catch (IOException)
      {
      }
      catch (UnauthorizedAccessException)
      {
      }
    }

    private static void CreateFolder(string path)
    {
      string folder = Path.GetDirectoryName(Path.GetFullPath(path));
      if (!string.IsNullOrEmpty(folder))
        Directory.CreateDirectory(folder);
    }

    #endregion
  }
}
