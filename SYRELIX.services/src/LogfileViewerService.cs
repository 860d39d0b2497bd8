/*
 * Holds the paths of three log files and their folder and opens them through the Windows shell.
 * Each path starts under the user's ApplicationData folder and can be replaced through its setter.
 * The file openers share OpenFile, which passes the full path to Process.Start so the file's
 * associated program opens it, keeps the started process in LastOpenFile, and turns any exception
 * into false. The folder opener starts explorer.exe on LogfileFolder the same way. DialogService
 * reads LogfileFolder to choose initial dialog folders.
 */
using System.Windows;
using System;
using System.Diagnostics;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Properties;
using System.IO;

namespace SYRELIX.services
{
  public class LogfileViewerService : ILogfileViewerService
  {
    private string _errorLogfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\Logs\\errorLogfile.txt";
    private string _communicationLogfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\Logs\\logfile.txt";
    private string _calibrationLogfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\Logs\\calibrationLogfile.txt";
    /// <summary>
    /// Set separately from the three file paths, so changing it does not move the files, and vice
    /// versa.
    /// </summary>
    private string _logfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\Logs\\";

    /// <summary>
    /// Set by OpenFile after each successful start; Process.Start can return null when the shell
    /// hands the file to an already running program.
    /// </summary>
    public Process LastOpenFile { get; set; }

    public string ErrorLogfilePath
    {
      get { return _errorLogfilePath; }
      set { _errorLogfilePath = value; }
    }

    public string CommunicationLogfilePath
    {
      get { return _communicationLogfilePath; }
      set { _communicationLogfilePath = value; }
    }

    public string CalibrationLogfilePath
    {
      get { return _calibrationLogfilePath; }
      set { _calibrationLogfilePath = value; }
    }

    public string LogfileFolder
    {
      get { return _logfileFolder; }
      set { _logfileFolder = value; }
    }

    public bool OpenErrorLogfile()
    {
      return OpenFile(ErrorLogfilePath);
    }

    public bool OpenCalibrationLogfile()
    {
      return OpenFile(CalibrationLogfilePath);
    }

    public bool OpenLogfileFolder()
    {
      try
      {
        // Returns true as soon as explorer starts, even if the folder does not exist.
        Process.Start("explorer.exe", LogfileFolder);
        return true;
      }
      catch 
      {
        return false;
      }
    }

    public bool OpenCommunicationLogfile()
    {
      return OpenFile(CommunicationLogfilePath);
    }

    private bool OpenFile(string path)
    {
      try
      {
        // Invalid path characters and missing files both raise exceptions that the catch below
        // turns into false.
        var file = new FileInfo(path);
        LastOpenFile = Process.Start(file.FullName);
        return true;
      }
      catch 
      {
        return false;
      }
    }
  }
}
