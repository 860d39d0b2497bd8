/*
 * Tests the program's services as resolved from the container that ProgramContainer.Create builds,
 * with a DialogRecorder standing in for message boxes. xUnit makes a new instance of the class for
 * each test, so each test gets its own container and recorder. The settings tests round-trip user
 * settings through the serialize service and its missing-file default. The message and logger
 * tests tag their text with a fresh GUID, then search the shared log files through LogText for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Events;
using SYRELIX.domain;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The services' own jobs, with the services as the program's container holds them (see
    /// ProgramContainer); message boxes are answered Yes.
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// Boxes answer Yes. MessagesAreRoutedBySeverity switches this to No at its end to check
        /// the confirmation result; the change stays within that test's instance.
        /// </summary>
        private readonly DialogRecorder _dialogs = new DialogRecorder { Answer = DialogMessageBoxResult.Yes };
        private readonly IUnityContainer _container;
        private readonly string _logFolder;

        public ServicesTests()
        {
            _container = ProgramContainer.Create(_dialogs);
            // This must run after Create. Create sets XDG_CONFIG_HOME when it is unset, and under
            // Mono the ApplicationData folder follows it.
            _logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Elmerex", "IPS2550", "Logs");
        }

        private string LogText(string file)
        {
            string path = Path.Combine(_logFolder, file);
            // A missing log file reads as empty, so Contains fails with an assertion message
            // rather than an IO exception, and DoesNotContain passes.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void UserSettingsAreSavedAndLoadedBack()
        {
            var manager = _container.Resolve<IManager>();
            var serializer = _container.Resolve<IUserSettingsSerializeService>();
            // A GUID file name keeps runs and tests from reading each other's files.
            string file = Path.Combine(Path.GetTempPath(), "SYRELIX.Tests", Guid.NewGuid() + ".xml");
            manager.Settings.UserSettings.Language = "de-de";
            manager.Settings.UserSettings.CommSettings.I2CAddress = 0x25;

            Assert.True(serializer.SerializeUserSettings(file).Success);
            // A fresh UserSettings object makes the asserts below prove the values came from the
            // file, not from memory.
            manager.Settings.UserSettings = new UserSettings();
            Assert.True(serializer.DeserializeUserSettings(file).Success);

            Assert.Equal("de-de", manager.Settings.UserSettings.Language);
            Assert.Equal(0x25, manager.Settings.UserSettings.CommSettings.I2CAddress);

            // This truncated XML must fail to load. The error text must start with the settings
            // file's name, and the settings loaded before must stay in place.
            File.WriteAllText(file, "<UserSettings><Language>");
            var broken = serializer.DeserializeUserSettings(file);
            Assert.False(broken.Success);
            Assert.StartsWith("UserSettings.xml:", broken.ErrorMessage);
            Assert.Equal("de-de", manager.Settings.UserSettings.Language);
        }

        [Fact]
        public void MissingUserSettingsFileIsCreatedFromTheDefault()
        {
            var manager = _container.Resolve<IManager>();
            var serializer = _container.Resolve<IUserSettingsSerializeService>();
            // The service copies the default from .\Resources\UserSettings.cfgx (MONO_IOMAP maps the
            // backslashes).
            Directory.CreateDirectory("Resources");
            string defaultFile = Path.Combine("Resources", "UserSettings.cfgx");
            using (var stream = File.Create(defaultFile))
            {
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, new UserSettings { Language = "fr-fr" });
            }
            // Deleting the config file sends the deserialize call down the path that copies the
            // default.
            File.Delete(manager.DefaultConfigFilePath);

            try
            {
                Assert.True(serializer.DeserializeUserSettings(manager.DefaultConfigFilePath).Success);
            }
            finally
            {
                // The default is removed even when the assert fails, so other tests never pick up
                // this fr-fr file.
                File.Delete(defaultFile);
            }

            Assert.True(File.Exists(manager.DefaultConfigFilePath));
            Assert.Equal("fr-fr", manager.Settings.UserSettings.Language);
        }

        [Fact]
        public void MessagesAreRoutedBySeverity()
        {
            var messages = _container.Resolve<IMessageService>();
            var statusbar = new List<string>();
            // Passing true keeps a strong reference to the statusbar.Add delegate, so Prism does
            // not drop the subscriber before the events are published.
            _container.Resolve<IEventAggregator>().GetEvent<ShowStatusMessageEvent>().Subscribe(statusbar.Add, true);
            string id = Guid.NewGuid().ToString("N");

            messages.ShowInformation("log only " + id, SeverityEnum.Severity1, true);
            messages.ShowInformation("status " + id, SeverityEnum.Low);
            messages.ShowInformation("default " + id);
            messages.ShowInformation("box " + id, SeverityEnum.Warning, true);
            messages.ProcessResponse(new ResponseInformation { MessageSource = "Console", ErrorMessage = "failed " + id, ErrorSeverity = SeverityEnum.Critical, SuccessMessage = "ok" });

            // Only Low and the default severity reach the status bar; Severity1 and Warning, both
            // sent with true, do not. Warning and the Critical response become message boxes
            // captioned Error, and the response's text is prefixed with its source.
            Assert.Equal(new[] { "status " + id, "default " + id }, statusbar);
            Assert.Equal(new[] { "Error: box " + id, "Error: Console: failed " + id }, _dialogs.Boxes);
            // Severity1 with true is written to the error log only, while Low goes to the general
            // log.
            Assert.Contains("log only " + id, LogText("errorLogfile.txt"));
            Assert.DoesNotContain("log only " + id, LogText("logfile.txt"));
            Assert.Contains("status " + id, LogText("logfile.txt"));

            _dialogs.Answer = DialogMessageBoxResult.No;
            Assert.False(messages.ShowConfirmationMessage("Sure?", "Question"));
        }

        [Fact]
        public void LoggerWritesEachDestinationAndTheCsvFile()
        {
            var logger = _container.Resolve<ILoggerService>();
            string id = Guid.NewGuid().ToString("N");
            string csv = Path.Combine(Path.GetTempPath(), "SYRELIX.Tests", id, "measure.csv");

            logger.LogData("calibrated " + id, "Gain", LogDestination.Calibration);
            logger.LogData("failed " + id, null, LogDestination.Error);
            logger.LogData("swept " + id, destination: LogDestination.Both);
            logger.WriteCSVHeader(csv, "0000 0012", "Index;Sin;Cos");
            File.AppendAllText(csv, "0;1;2" + Environment.NewLine);
            logger.WriteCSVFooter(csv);

            // Calibration entries put the column name between bars before the text. Both writes
            // the entry to the general log and to the calibration log.
            Assert.Contains("| Gain | calibrated " + id, LogText("calibrationLogfile.txt"));
            Assert.Contains("failed " + id, LogText("errorLogfile.txt"));
            Assert.Contains("swept " + id, LogText("logfile.txt"));
            Assert.Contains("swept " + id, LogText("calibrationLogfile.txt"));
            // The CSV expected: a Start line, the two header arguments on separate lines, the row
            // appended by the test, then an End line.
            string[] lines = File.ReadAllLines(csv);
            Assert.StartsWith("Start: ", lines[0]);
            Assert.Equal(new[] { "0000 0012", "Index;Sin;Cos", "0;1;2" }, new[] { lines[1], lines[2], lines[3] });
            Assert.StartsWith("End: ", lines[4]);
        }
    }
}
