/*
 * Runs wmic qfe to list installed hotfixes and checks for one of them by id. LoadInstalledHotfixes
 * starts a hidden wmic process, hands its redirected output to a new WmicQfeParser stored in
 * Parser, and returns the record count. QueryHotfixIdInstalled reloads the list and then searches
 * Parser, and both methods have thread-pool task wrappers.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace NeoBootstrapperApp.Deployment
{
    /// <summary>
    /// Queries the installed hotfixes through wmic qfe.
    /// </summary>
    public class WmicProcessRuntime
    {
        private const string WmicFileName = "wmic.exe";
        private const string QuickFixEngineeringCommand = "qfe get /value";
        private const string QfeHotfixCommand = "qfe get hotfixid";

        public WmicQfeParser Parser { get; private set; }

        public Task<bool> QueryHotfixIdInstalledAsync(string hotfixId)
        {

            return Task<bool>.Factory.StartNew(() => QueryHotfixIdInstalled(hotfixId));
        }

        public bool QueryHotfixIdInstalled(string hotfixId)
        {
            // The && makes LoadInstalledHotfixes replace Parser before it is searched, and the id
            // comparison is exact and case-sensitive.
            return  LoadInstalledHotfixes() > 0 && Parser.QfeInfoCollection.Any(x => x.HotfixId == hotfixId);
        }

        public Task<int> LoadInstalledHotfixesAsync()
        {
            return Task.Factory.StartNew(LoadInstalledHotfixes);
        }

        public int LoadInstalledHotfixes()
        {
            using (Process proc = CreateProcess())
            {
                proc.StartInfo.Arguments = QuickFixEngineeringCommand;

                proc.Start();
                // The parser reads the whole output before WaitForExit, which avoids a full-pipe
                // hang, and Parser is replaced on every load.
                Parser = new WmicQfeParser(proc.StandardOutput);
                proc.WaitForExit();
            }

            return Parser.QfeInfoCollection.Count;
        }

        private static Process CreateProcess()
        {
            return new Process
                       {
                           StartInfo =
                               {
                                   CreateNoWindow = true,
                                   FileName = WmicFileName,
                                   RedirectStandardOutput = true,
                                   UseShellExecute = false,
                                   Verb = "runas"
                               }
                       };
        }

    }
}
