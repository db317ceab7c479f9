/*
 * Runs dism.exe against the NetFX3 feature and returns its captured standard output as a string,
 * without interpreting it. The three public async methods wrap private synchronous ones on
 * thread-pool tasks: enable online, enable from a local source with /LimitAccess, and query
 * feature info, whose text can be passed to DismFeatureInfoParser. Each private method builds a
 * fresh hidden process through CreateProcess, sets its arguments, reads all output, waits for exit
 * and then disposes the process. No state is kept between calls.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace NeoBootstrapperApp.Deployment
{
    public class DismProcessRuntime
    {
        private const string DismFileName = "dism.exe";

        /// <summary>
        /// /All also enables any parent features NetFX3 depends on, and the offline argument is
        /// built on this same string.
        /// </summary>
        private const string EnableNetFx35OnlineArgument = "/Online /Enable-Feature /FeatureName:NetFX3 /All";

        private const string NetFx35StateArgument = @"/Online /Get-FeatureInfo /FeatureName:NetFX3";

        public Task<string> EnableNetFxOnlineAsync()
        {
            // The task's result is dism's raw output, and a failure to start the process surfaces
            // as the task's exception.
            return Task.Factory.StartNew(EnableNetFxOnline);
        }

        public Task<string> EnableNetFxOfflineAsync(string path)
        {
            return Task.Factory.StartNew(() => EnableNetFxOffline(path));
        }

        public Task<string> LoadNetFx35FeatureInfoAsync()
        {
            return Task.Factory.StartNew(LoadNetFx35FeatureInfo);
        }

        private string EnableNetFxOnline()
        {
            using (var proc = CreateProcess())
            {
                proc.StartInfo.Arguments = EnableNetFx35OnlineArgument;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.Start();

                // Output is read to the end before WaitForExit, because waiting first could block
                // forever once dism fills the redirected output pipe.
                string standardOutput = proc.StandardOutput.ReadToEnd();

                proc.WaitForExit();

                return standardOutput;
            }
        }

        private string EnableNetFxOffline(string path)
        {
            using (Process proc = CreateProcess())
            {
                proc.StartInfo.Arguments = CreateEnableOfflineArgument(path);
                proc.StartInfo.RedirectStandardOutput = true;
                proc.Start();

                string standardOutput = proc.StandardOutput.ReadToEnd();

                proc.WaitForExit();

                return standardOutput;
            }
        }

        private string LoadNetFx35FeatureInfo()
        {
            using (Process proc = CreateProcess())
            {
                proc.StartInfo.Arguments = NetFx35StateArgument;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.Start();

                string standardOutput = proc.StandardOutput.ReadToEnd();

                proc.WaitForExit();

                return standardOutput;
            }
        }

        private Process CreateProcess()
        {
            var proc = new Process();
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.CreateNoWindow = true;
            // Sysnative is the WOW64 alias through which a 32-bit process reaches the native
            // System32, so a 32-bit host runs the 64-bit dism.
            proc.StartInfo.FileName = System.Environment.Is64BitOperatingSystem 
                                           ? CreateDismSysNativePath()
                                           : DismFileName;
            proc.StartInfo.UseShellExecute = false;

            return proc;
        }

        private string CreateEnableOfflineArgument(string sxsPath)
        {
            // Quotes are stripped so the path cannot close the quoted /Source value early. For
            // C:\sxs the arguments end in /All /LimitAccess /Source:"C:\sxs", and null gives an
            // empty source.
            string safePath = (sxsPath ?? string.Empty).Replace("\"", string.Empty);
            return string.Format(@"{0} /LimitAccess /Source:""{1}""", EnableNetFx35OnlineArgument, safePath);
        }

        public string CreateDismSysNativePath()
        {
            return string.Format(@"{0}\Sysnative\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows), DismFileName);
        }
    }
}
