/*
 * Exercises the Windows 8.1 hotfix check through the wmic found first on PATH, feeding it a hotfix
 * list from a temporary file that each test writes. The constructor finds the stubs folder above
 * the test's base directory, puts it at the front of PATH once per process and names the file in
 * WMIC_QFE_FILE; Dispose deletes the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NeoBootstrapperApp.Deployment;
using NeoBootstrapperApp.Localization;
using NeoBootstrapperApp.Wizard;
using Xunit;

namespace NeoBootstrapperApp.Tests
{
    /// <summary>
    /// The Windows 8.1 hotfix check, run against the wmic stand-in in stubs/ with a hotfix list of
    /// the test's own.
    /// </summary>
    public class HotfixTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own file.
        /// </summary>
        private readonly string m_HotfixFile = Path.GetTempFileName();

        public HotfixTests()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output directory until a parent holds a stubs folder.
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
                folder = folder.Parent;
            var stubs = Path.Combine(folder.FullName, "stubs");
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is process-wide and the constructor runs for every test, so the folder is
            // prepended only when it is not already first.
            if (!path.StartsWith(stubs))
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("WMIC_QFE_FILE", m_HotfixFile);
        }

        public void Dispose()
        {
            File.Delete(m_HotfixFile);
        }

        [Fact]
        public async Task Win81PageReportsWhetherTheHotfixIsInstalled()
        {
            File.WriteAllLines(m_HotfixFile, new[] { "KB2919355", "KB2973337" });
            var page = new WizardWin81VerifyHotfixInstalledViewModel();
            var task = page.VerifyHotfixIsInstalledAsync("KB2973337");
            task.Start();
            Assert.True(await task);
            Assert.StartsWith(ApplicationTexts.Win81HotfixStartupMessage, page.WizardInfo);
            Assert.Contains(ApplicationTexts.Win81HotfixInstalledOK, page.WizardInfo);

            File.WriteAllLines(m_HotfixFile, new[] { "KB2919355" });
            // A fresh page is used because WizardInfo holds the earlier result's text.
            page = new WizardWin81VerifyHotfixInstalledViewModel();
            task = page.VerifyHotfixIsInstalledAsync("KB2973337");
            task.Start();
            // When the hotfix is missing, the info is exactly the not-installed text, with no
            // startup message.
            Assert.False(await task);
            Assert.Equal(ApplicationTexts.Win81HotfixInstalledNotOK, page.WizardInfo);
        }

        [Fact]
        public void WmicRuntimeCountsEveryRecordAndMatchesIdsExactly()
        {
            File.WriteAllLines(m_HotfixFile, new[] { "KB2919355", "KB2973337", "KB3000850" });
            var wmic = new WmicProcessRuntime();

            // All three records are counted, and lookups match the whole id case-sensitively, so
            // lower case or a prefix fails.
            Assert.Equal(3, wmic.LoadInstalledHotfixes());
            Assert.True(wmic.QueryHotfixIdInstalled("KB2973337"));
            Assert.False(wmic.QueryHotfixIdInstalled("kb2973337"));
            Assert.False(wmic.QueryHotfixIdInstalled("KB297333"));
        }
    }
}
