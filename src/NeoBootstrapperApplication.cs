/*
 * Runs the custom Burn bootstrapper application. Startup relaunches an unelevated process with the
 * runas verb on Windows 8 or later. Run then takes a named mutex so that a second setup, unless
 * launched as an upgrade, quits. It also loads package display names from the bundle manifest. A
 * silent or passive command chains Detect, Plan and Apply through engine events, while a full
 * display shows one of two main windows and publishes static close, minimize and license actions.
 * Both paths block in Dispatcher.Run until a handler quits the engine and shuts the dispatcher
 * down, and the first cleanup to run releases the mutex.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Deployment;
using NeoBootstrapperApp.Services;
using NeoBootstrapperApp.Util;
using NeoBootstrapperApp.Wizard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using StartupEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.StartupEventArgs;

[assembly: BootstrapperApplication(typeof(NeoBootstrapperApp.NeoBootstrapperApplication))]

namespace NeoBootstrapperApp
{
    public class NeoBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// Qualifies the element names read from the bundle manifest XML in LoadApplicationData and
        /// LoadBundleManifestData.
        /// </summary>
        private static readonly XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        /// <summary>
        /// Serves both as the prefix of the command-line argument and as the name of the Burn
        /// string variable that argument overrides.
        /// </summary>
        public static readonly string BurnBundleProductFolder = "PRODUCTFOLDER";
        public static readonly string BurnBundleChosenLanguage = "CHOSENLANGUAGE";
        /// <summary>
        /// Run compares this with the WixBundleTag variable, and a match shows
        /// RuntimeMainWindowViewModel instead of MainWindowViewModel.
        /// </summary>
        private static readonly string RuntimeBundleTagName = "RUNTIME";

        /// <summary>
        /// Name of the system mutex that lets one setup process detect another.
        /// VerifyNamedObjectMutexIsFree opens it and CheckRegisterMultipleInstanceGuard creates it.
        /// </summary>
        private const string MutexObjectName = "WelderaNeoDevSetup";

        /// <summary>
        /// Set when the user confirms cancelling during installation. OnProgress then answers every
        /// later progress event with Cancel.
        /// </summary>
        private bool m_CancelInstallationPremature;
        /// <summary>
        /// Set only after this process passes the instance guard. The window's Closed handler
        /// checks it, so a process that did not take the mutex neither quits the engine nor
        /// releases it. ReleaseNamedObject clears it once the mutex is released.
        /// </summary>
        private static bool m_CanReleaseMutex;
        /// <summary>
        /// Holds the mutex opened by VerifyNamedObjectMutexIsFree or created by
        /// CheckRegisterMultipleInstanceGuard. It stays null on the upgrade path, which skips both,
        /// so ReleaseNamedObject then does nothing.
        /// </summary>
        private static Mutex m_NamedObjectMutex;

        /// <summary>
        /// Captured on the thread that executes Run. Handlers call InvokeShutdown on it to end that
        /// thread's Dispatcher.Run.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Set only on the full-UI path in Run and null otherwise. Calling it closes the main
        /// window, which goes through the Closing confirmation and then the Closed cleanup.
        /// </summary>
        public static Action WindowCloseAction { get; private set; }

        public static Action WindowMinimizeAction { get; private set; }

        /// <summary>
        /// EulaConfirmViewModel enables its license command only while this is non-null.
        /// </summary>
        public static Action ShowEulaWindowAction { get; private set; }

        /// <summary>
        /// Exit code handed to Engine.Quit. It is 0 by default, 2 after a confirmed cancel, or the
        /// nonzero ApplyComplete status in a silent run.
        /// </summary>
        public static int EngineQuitResult { private get; set; }

        /// <summary>
        /// SetProductFolderFromCommandLine updates this only when the command line names a folder
        /// different from the one the Burn variable already holds.
        /// </summary>
        public static string NeoInstallFolder { get; set; }

        /// <summary>
        /// If user is in the middle of installing the bundle, we want to require an explicit confirmation for canceling
        /// </summary>
        public static bool IsInstallingBundle { private get; set; }

        /// <summary>
        /// RestartIfNeeded runs before the base startup handler, and when it relaunches it has
        /// already asked the engine to quit with 8.
        /// </summary>
        protected override void OnStartup(StartupEventArgs args)
        {
            RestartIfNeeded();
            base.OnStartup(args);
        }

        /// <summary>
        /// True on Windows with major version 6 or higher when the process token is not in the
        /// Administrators role.
        /// </summary>
        private static bool UacShieldRequired
        {
            get { return OperatingSystemSupportsUac && !UserIsRunningAsAdmin; }
        }

        /// <summary>
        /// Maps each package id to its DisplayName from the manifest. LoadBundleManifestData fills
        /// it before either the silent or the GUI path starts.
        /// </summary>
        public static Dictionary<string, string> WixPackageProperties { get; private set; }

        /// <summary>
        /// The dispatcher captured here runs both the window and the silent event handlers until
        /// InvokeShutdown.
        /// </summary>
        protected override void Run()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;

            // Failing the guard shows a warning, then quits with 0 and shuts the dispatcher down.
            // Dispatcher.Run is never entered on this path.
            if (!CheckRegisterMultipleInstanceGuard())
            {
                // Already an installer running, this will kill current process
                if (Application.Current != null)
                    Application.Current.Shutdown();
                Engine.Quit(0);
                Dispatcher.InvokeShutdown();
            }
            else
            {
                m_CanReleaseMutex = true; // This process retains ownership of the mutex until exiting.
                // Fills WixPackageProperties before the silent or GUI path begins.
                LoadBundleManifestData();

                // Read before the branch, but only the GUI path uses it, to pick the main window.
                var bundleTag = Engine.StringVariables["WixBundleTag"];

                if (IsSilent)
                {
                    // Command.Action is passed on unchanged, so the same chain handles install,
                    // uninstall or any other requested action.
                    LaunchSilent(Command.Action);
                }
                else
                {
                    Engine.Log(LogLevel.Verbose, @"Launching custom GUI");
                    // Registered before the view models are constructed, so the services are in
                    // place when their constructors run.
                    ServiceContainer.Instance.AddService<IMessageBoxService>(new MessageBoxService());
                    ServiceContainer.Instance.AddService<IFolderBrowserDialogService>(new FolderBrowserDialogService());
                    MainWindowBaseViewModel mainWindow;

                    // Determine which of the two main windows should be the default content/view
                    if (bundleTag == RuntimeBundleTagName)
                    {
                        mainWindow = new RuntimeMainWindowViewModel(this);
                    }
                    else
                    {
                        mainWindow = new MainWindowViewModel(this);
                    }

                    var view = new MainWindow { DataContext = mainWindow };
                    // Closing can be cancelled. Answering No keeps the window open, while Yes
                    // records exit code 2 and sets the flag that OnProgress turns into a Cancel
                    // result.
                    view.Closing += (sender, args) =>
                        {
                            // A confirmation for cancel is required when canceling
                            if (IsInstallingBundle)
                            {
                                var result = MessageBox.Show(Localization.ApplicationTexts.AreYouSureYouWantToCancel, Localization.ApplicationTexts.Cancel, MessageBoxButton.YesNo);
                                if (result == MessageBoxResult.No)
                                    args.Cancel = true;
                                else
                                {
                                    EngineQuitResult = 2;
                                    m_CancelInstallationPremature = true;
                                }
                            }
                        };
                    view.Closed += (sender, args) =>
                        {
                            if (!m_CanReleaseMutex)
                                return;
                            // The engine gets its exit code first, then the mutex is released on
                            // the thread that created it, and only then does InvokeShutdown let
                            // Run return from Dispatcher.Run.
                            Engine.Quit(EngineQuitResult);
                            ReleaseNamedObject();
                            Dispatcher.InvokeShutdown();
                        };
                    // Exposed statically so view models without a reference to the window can
                    // close it, minimize it or show the license.
                    WindowCloseAction = view.Close;
                    WindowMinimizeAction = () => view.WindowState = WindowState.Minimized;
                    ShowEulaWindowAction = ShowEulaWindow;

                    // Show does not block, so the thread continues into Dispatcher.Run, which then
                    // pumps the window's messages.
                    view.Show();
                }

                // Blocks this thread until a handler shuts the dispatcher down.
                Dispatcher.Run();
                // The mutex belongs to this thread, so the unattended path releases it here.
                ReleaseNamedObject();
            }
        }

        /// <summary>
        /// Also releases the mutex here, for a shutdown that does not go through the window's
        /// Closed handler or the end of Run.
        /// </summary>
        protected override void OnShutdown(ShutdownEventArgs args)
        {
            ReleaseNamedObject();
            base.OnShutdown(args);
        }

        private static void ReleaseNamedObject()
        {
            // Only a process that passed the guard owns the mutex, and it releases it once.
            if (m_NamedObjectMutex != null && m_CanReleaseMutex)
            {
                // Cleared before ReleaseMutex, so a later call from Closed, the end of Run or
                // OnShutdown skips the release.
                m_CanReleaseMutex = false;
                m_NamedObjectMutex.ReleaseMutex();
            }
        }

        private bool CheckRegisterMultipleInstanceGuard()
        {
            bool createdNew;

            // Don't check for multiple instance guard if we are doing modify.
            if (Command.Relation == RelationType.Upgrade) return true;

            // An existing mutex means another process still has a handle to it, so the warning is
            // shown and false is returned without creating one.
            if (!VerifyNamedObjectMutexIsFree()) return ShowMultipleInstanceMessage();

            // initiallyOwned is true, but this process owns the mutex only when createdNew comes
            // back true. If the name appeared between the check and this call, the warning path
            // returns false.
            m_NamedObjectMutex = new Mutex(true, MutexObjectName, out createdNew);
            return createdNew || ShowMultipleInstanceMessage();
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly as the guard outcome
        /// after warning the user.
        /// </summary>
        private static bool ShowMultipleInstanceMessage()
        {
            MessageBox.Show(Localization.ApplicationTexts.SetupInstanceRunningMsg,
                            Localization.ApplicationTexts.SetupInstanceRunningCaption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// Returns true only when the name cannot be opened, either because it does not exist or
        /// because access is denied. A successful open, or any other exception, counts as in use.
        /// </summary>
        private static bool VerifyNamedObjectMutexIsFree()
        {
            try
            {
                m_NamedObjectMutex = Mutex.OpenExisting(MutexObjectName);
                return false;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Make it possible to cancel the UI prematurely
        protected override void OnProgress(ProgressEventArgs args)
        {
            // Once the flag is set, every progress callback answers Cancel, which asks the engine
            // to stop the running apply.
            if (m_CancelInstallationPremature)
                args.Result = Result.Cancel;
            base.OnProgress(args);
        }

        private string ParseProductFolderCommandLineArg()
        {
            // Example: PRODUCTFOLDER=D:\Neo yields D:\Neo. The match is a case-sensitive prefix
            // test, an argument without '=' is returned whole, and with several '=' only the text
            // between the first two is kept. No match gives null.
            string productFolderCmdLineArg = Command.GetCommandLineArgs().FirstOrDefault(x => x.StartsWith(BurnBundleProductFolder));
            if (!string.IsNullOrEmpty(productFolderCmdLineArg))
            {
                if (productFolderCmdLineArg.Contains('='))
                    productFolderCmdLineArg = productFolderCmdLineArg.Split('=')[1];
            }
            return productFolderCmdLineArg;
        }

        private void SetProductFolderFromCommandLine()
        {
            string productFolder = ParseProductFolderCommandLineArg();
            // The Burn variable is overwritten only when it already exists and differs, and
            // NeoInstallFolder changes only in that case.
            if (!string.IsNullOrEmpty(productFolder) && Engine.StringVariables.Contains(BurnBundleProductFolder) &&
                (productFolder != Engine.StringVariables[BurnBundleProductFolder])
            )
            {
                Engine.StringVariables[BurnBundleProductFolder] = productFolder;
                NeoInstallFolder = productFolder;
            }
        }

        /// <summary>
        /// On the versions IsWindows8OrLater accepts, an unelevated process relaunches the
        /// original bundle with the "runas" verb and quits with 8.
        /// </summary>
        private void RestartIfNeeded()
        {
            // Both checks must pass: Windows 8 (version 6.2) or later, and an unelevated process
            // on a UAC-capable system.
            if (!IsWindows8OrLater) return;
            if (!UacShieldRequired) return;

            // Relaunches the bundle's original source rather than the path of the running
            // executable.
            string setupFileName = Engine.StringVariables["WixBundleOriginalSource"];
            var processInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = setupFileName,
                Verb = "runas",
            };

            var args = Environment.GetCommandLineArgs();
            // Element 0 is the executable path. Example of the quoting below: C:\My Dir\ becomes
            // "C:\My Dir\\" and a"b becomes "a\"b". A null argument is also dropped.
            if (args.Length > 1)   // Skip exe name
            {
                // Arguments containing "burn." are dropped. The rest are quoted, with backslashes
                // before a quote doubled, so a value with spaces reaches the new process whole.
                processInfo.Arguments = string.Join(" ", args.Skip(1).Where(x => x?.Contains("burn.") == false)
                    .Select(x => "\"" + Regex.Replace(Regex.Replace(x, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""));
            }

            Engine.Log(LogLevel.Verbose, "Process is RESTARTING with Administrative Privileges");

            try
            {
                // With UseShellExecute and the runas verb, Windows shows the UAC prompt. If the
                // user declines, Process.Start throws and the failure is only logged.
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Error, string.Format("{0} failed. {1}", setupFileName, ex.Message));
            }

            // Quits with 8 whether or not the elevated copy started.
            Engine.Quit(8); // Exit this process after spawning the new one
        }

        private void LaunchSilent(LaunchAction launchAction)
        {
            // Shared by the Error and ApplyComplete handlers below. Error replaces it on each
            // event, so ApplyComplete reports the latest error, or builds its own summary when no
            // error arrived.
            StringBuilder errorMessageBuilder = null;

            Engine.Log(LogLevel.Verbose, "Launching silent " + launchAction);
            // Applies a PRODUCTFOLDER command-line value before Detect and Plan run.
            SetProductFolderFromCommandLine();

            // The handlers are attached before Detect and Plan, so their completion events are
            // caught. The chain runs Plan, then PlanComplete calls Apply, then ApplyComplete
            // quits.
            PlanComplete += (sender, args) =>
            {
                Engine.Log(LogLevel.Verbose, "Plan complete; applying " + launchAction + " action on engine.");

                // A negative status marks a failed plan and skips Apply.
                if (args != null && args.Status >= 0)
                    Engine.Apply(IntPtr.Zero);
            };

            ApplyComplete += (sender, args) =>
            {
                Engine.Log(LogLevel.Verbose, "Silent " + launchAction + " completed. Calling Engine.Quit.");

                // A zero status keeps EngineQuitResult at its current value.
                if (args.Status != 0)
                {
                    EngineQuitResult = args.Status;

                    if (errorMessageBuilder == null)
                    {
                        errorMessageBuilder = new StringBuilder()
                            .AppendLine("ApplyComplete event")
                            .AppendLine(string.Format("LaunchAction: {0}", launchAction))
                            .AppendLine(string.Format("ApplyCompleteEventArgs, Result: {0}, Status: {1}",
                                args.Result, args.Status.ToString()));
                    }

                    Engine.Log(LogLevel.Verbose, errorMessageBuilder.ToString());

                    // Uninstall failures are only logged. Any other action also shows a message
                    // box, even in a silent run.
                    if (launchAction != LaunchAction.Uninstall)
                        MessageBox.Show(errorMessageBuilder.ToString(), "Setup Complete Error");
                }

                Engine.Quit(EngineQuitResult);
                // Lets Dispatcher.Run return so that Run exits. This handler runs on the engine's
                // thread, so the captured dispatcher is shut down.
                Dispatcher.InvokeShutdown();
            };

            Error += (sender, args) =>
            {
                Engine.Log(LogLevel.Verbose, string.Format("Error event message: {0}", args.ErrorMessage));

                errorMessageBuilder = new StringBuilder()
                    .AppendLine(string.Format("Error type: {0}", args.ErrorType))
                    .AppendLine(string.Format("Error code: {0}", args.ErrorCode))
                    .AppendLine(args.ErrorMessage);
            };

            // Asks the user before forcing a reboot.
            RestartRequired += OnSilentRestartRequired;

            // Enable Net Fx 3.5 optional component.
            if (IsWindows8OrLater)
            {
                Engine.Log(LogLevel.Verbose, "(Version >= Windows 8.1) Enabling Net Fx 3.5 Feature.");
                // task.Wait blocks until DISM finishes, so Detect and Plan start only afterwards.
                var dism = new DismProcessRuntime();
                var task = dism.EnableNetFxOnlineAsync();
                task.Wait();
                Engine.Log(LogLevel.Verbose, "Net Fx 35 Enabled. Running regular install bundle chain.");
            }

            // Detect must come before Plan, and Plan's result arrives through the PlanComplete
            // handler above.
            Engine.Detect();
            Engine.Plan(launchAction);
        }

        private void OnSilentRestartRequired(object sender, RestartRequiredEventArgs restartRequiredEventArgs)
        {
            Engine.Log(LogLevel.Verbose, "The computer needs to restart in order to finish the setup. (RestartRequired).");

            var result = MessageBox.Show(
                "Windows needs to reboot before the installation can continue. Do you want to reboot now?",
                "Reboot required",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation);

            // Only Yes acts: the engine quits with 102 and the reboot command starts. No returns
            // without changing the run.
            if (result == MessageBoxResult.Yes)
            {
                Engine.Quit(102);
                ShutdownAndRestartWindows();
            }
        }

        private void ShutdownAndRestartWindows()
        {
            var info = new ProcessStartInfo();
            info.FileName = "cmd";
            info.WindowStyle = ProcessWindowStyle.Hidden;
            // Forces a restart (-f -r) after a 5-second delay (-t 05), run through a hidden cmd
            // window.
            info.Arguments = "/C shutdown -f -r -t 05";

            Process.Start(info);
        }

        private void ShowEulaWindow()
        {
            // Shown modally and kept off the taskbar. ShowDialog returns only after the window
            // closes.
            var window = new EulaWindow
                {
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

            window.ShowDialog();
        }

        private bool IsSilent
        {
            // Passive and None both count as silent, so only Full opens the custom window.
            get { return Command.Display != Display.Full; }
        }

        private bool IsWindows8OrLater
        {
            get
            {
                // Example: 6.1 gives false, 6.2 and 6.3 give true, and 10.0 is true through the
                // major-version test.
                return (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)
                       || Environment.OSVersion.Version.Major > 6;
            }
        }

        private static bool OperatingSystemSupportsUac
        {
            get
            {
                return Environment.OSVersion.Version.Major >= 6;
            }
        }

        private static bool UserIsRunningAsAdmin
        {
            get
            {
                // Checks the current process token. Under UAC, a filtered administrator token is
                // not in the Administrators role.
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        private void LoadBundleManifestData()
        {
            XElement data = LoadApplicationData();
            // Descendants finds WixPackageProperties elements at any depth below the root.
            var packageProperties = data.Descendants(ManifestNamespace + "WixPackageProperties");
            WixPackageProperties = new Dictionary<string, string>();
            foreach (XElement packageProperty in packageProperties)
            {
                var package = packageProperty.Attribute("Package")?.Value;
                var name = packageProperty.Attribute("DisplayName")?.Value ?? string.Empty;
                // Entries missing either attribute are skipped. A repeated Package id makes
                // Dictionary.Add throw.
                if (string.IsNullOrEmpty(package) == false && string.IsNullOrEmpty(name) == false)
                    WixPackageProperties.Add(package, name);
            }
        }

        private XElement LoadApplicationData()
        {
            // The manifest is expected in the same folder as this assembly.
            string assemblyFolder = Path.GetDirectoryName(GetType().Assembly.Location);
            string path = Path.Combine(assemblyFolder, "BootstrapperApplicationData.xml");

            using (var reader = new StreamReader(path))
            {
                string xml = reader.ReadToEnd();
                XDocument doc = XDocument.Parse(xml);
                // Returns the root only when its qualified name matches; otherwise
                // XContainer.Element returns null.
                return doc.Element(ManifestNamespace + "BootstrapperApplicationData");
            }
        }
    }
}
