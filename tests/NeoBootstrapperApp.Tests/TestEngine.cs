/*
 * Implements IBootstrapperEngine for tests: public dictionaries hold the variables, Detect, Plan,
 * Apply and Quit only append to Calls, and variable reads and FormatString follow the engine's
 * buffer-size protocol. CreateApplication passes the engine through WiX's factory so the
 * application is built as Burn would build it. Members the tests do not use throw
 * NotSupportedException, so an unexpected call fails the test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NeoBootstrapperApp.Tests
{
    /// <summary>
    /// The tests' own Burn engine: it keeps variables, expands [Name] in FormatString and records
    /// Detect, Plan, Apply and Quit.
    /// </summary>
    internal class TestEngine : IBootstrapperEngine
    {
        private const int ENotFound = unchecked((int)0x80070490);
        private const int EMoreData = unchecked((int)0x800700EA);

        /// <summary>
        /// Tests fill these before the application is created, since the view models read variables
        /// when they are built.
        /// </summary>
        public readonly Dictionary<string, string> StringVariables = new Dictionary<string, string>();
        public readonly Dictionary<string, long> NumericVariables = new Dictionary<string, long>();
        /// <summary>
        /// Entries look like "Detect", "Plan Repair", "Apply" or "Quit 0".
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// The cast fails if the factory builds another application type.
        /// </summary>
        public static NeoBootstrapperApplication CreateApplication(TestEngine engine)
        {
            var command = new Command();
            return (NeoBootstrapperApplication)new BootstrapperApplicationFactory().Create(engine, ref command);
        }

        public void Detect(IntPtr hwndParent) { Calls.Add("Detect"); }

        public void Plan(LaunchAction action) { Calls.Add("Plan " + action); }

        public void Apply(IntPtr hwndParent) { Calls.Add("Apply"); }

        public void Quit(int dwExitCode) { Calls.Add("Quit " + dwExitCode); }

        public void Log(LogLevel level, string wzMessage) { }

        /// <summary>
        /// E.g. "NEO DEV" has 7 chars: a call without a buffer gets pcchValue 8 and EMoreData; a
        /// call with 8 copies the 7 chars and the terminator and returns 0. A capacity equal to the
        /// length is too small because the terminator must fit.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value;
            if (!StringVariables.TryGetValue(wzVariable, out value))
                return ENotFound;
            // Burn asks with no buffer, or one too small, to learn the length first.
            if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return EMoreData;
            }
            // The chars are copied as UTF-16 with the terminator.
            Marshal.Copy((value + "\0").ToCharArray(), 0, wzValue, value.Length + 1);
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            StringVariables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            // A missing variable returns ENotFound and leaves pllValue at 0.
            return NumericVariables.TryGetValue(wzVariable, out pllValue) ? 0 : ENotFound;
        }

        public void SetVariableNumeric(string wzVariable, long llValue) { NumericVariables[wzVariable] = llValue; }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            string value;
            // One pass replaces every [Name] with its string variable, or with nothing if unknown;
            // e.g. "[ProgramFiles64Folder]NEO DEV" becomes "C:\Program Files\NEO DEV". Brackets
            // inside a substituted value are not expanded again.
            var formatted = Regex.Replace(wzIn, @"\[(\w+)\]", m => StringVariables.TryGetValue(m.Groups[1].Value, out value) ? value : string.Empty);
            // Same size rule as for variables: pcchOut must exceed the length to leave room for
            // the terminator.
            if (pcchOut <= formatted.Length)
            {
                pcchOut = formatted.Length + 1;
                return EMoreData;
            }
            wzOut.Clear().Append(formatted);
            return 0;
        }

        public void CloseSplashScreen() { throw new NotSupportedException(); }
        public int Elevate(IntPtr hwndParent) { throw new NotSupportedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotSupportedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotSupportedException(); }
        public void GetPackageCount(out int pcPackages) { throw new NotSupportedException(); }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotSupportedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotSupportedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotSupportedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotSupportedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotSupportedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotSupportedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotSupportedException(); }
        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotSupportedException(); }
    }
}
