using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SYRELIX.infrastructure;
using SYRELIX.localization;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The en-US string dictionary against the keys the code looks up, the language start-up, and
    /// the constructor guard the services use.
    /// </summary>
    public class LocalizationTests
    {
        private static string RepoRoot()
        {
            // The test runner may shadow-copy the assembly, so start from the application base.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "SYRELIX.slnx")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return dir.FullName;
        }

        [Fact]
        public void EveryKeyPassedToGetResourceStringIsInTheStringDictionary()
        {
            string root = RepoRoot();
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var dictionary = XDocument.Load(Path.Combine(root, "SYRELIX.localization", "src", "Languages", "en-US.xaml"))
                .Root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);

            var literal = new Regex("GetResourceString\\(\\s*@?\"([^\"]+)\"(\\s*\\+)?");
            var sources = Directory.GetFiles(root, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Split(Path.DirectorySeparatorChar).Any(d => d == "bin" || d == "obj" || d == "tests"));
            var keys = sources.SelectMany(f => literal.Matches(File.ReadAllText(f)).Cast<Match>())
                // A key followed by '+' is the prefix of built keys ("WriteMemoryView.Response." + code + ".Text").
                .Where(m => !m.Groups[2].Success).Select(m => m.Groups[1].Value).Distinct().ToList();

            Assert.True(keys.Count > 90, "found only " + keys.Count + " keys");
            var missing = keys.Where(k => !dictionary.ContainsKey(k)).ToList();
            Assert.True(missing.Count == 0, "missing: " + string.Join(", ", missing));
            // WriteMemoryViewPresenter builds the key for result codes 1 to 5.
            Assert.All(Enumerable.Range(1, 5), code => Assert.True(dictionary.ContainsKey("WriteMemoryView.Response." + code + ".Text")));
            Assert.All(dictionary.Values, text => Assert.False(string.IsNullOrWhiteSpace(text)));
        }

        [Fact]
        public void GetLanguageGivesTheTagOfTheUserLanguageAndFallsBackToTheDefault()
        {
            var manager = new Manager();
            var service = new LanguageStartUpService(manager);

            manager.Settings.UserSettings.Language = "en-us";
            Assert.Equal("en-US", service.GetLanguage());

            manager.Settings.UserSettings.Language = "not a language";
            Assert.Equal("en-US", service.GetLanguage());
        }
    }
}
