/*
 * Runs the installer wizard: the constructor creates each page once with its buttons, subscribes
 * to the Burn engine's events and starts detection, and the later steps switch CurrentPage.
 * Detection leads to the repair/uninstall, obsolete-system or start page; after the install
 * properties, the OS version decides whether a Windows 8.1 hotfix check, a .NET 3.5 check with
 * DISM runs, or nothing comes before the install is planned. Plan records the action,
 * OnPlanComplete starts Apply, and OnApplyComplete picks the restart, complete or failure page.
 * The static AutoBlockingEvent serves two waits: the engine thread during files in use, and the
 * reboot watcher task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Deployment;
using NeoBootstrapperApp.Localization;
using NeoBootstrapperApp.Services;
using NeoBootstrapperApp.Wizard;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// The wizard flow shared by both main windows. Every page is built here, on the UI thread;
    /// engine events arrive on Burn's thread and switch CurrentPage directly.
    /// </summary>
    public abstract class MainWindowBaseViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Signalled by the files-in-use page when the user has chosen, and by the restart page
        /// once the reboot has been scheduled.
        /// </summary>
        public static readonly AutoResetEvent AutoBlockingEvent = new AutoResetEvent(false);

        /// <summary>
        /// After this Windows 8.1 update, .NET 3.5 has to be enabled again.
        /// </summary>
        private const string Win81HotfixId = "KB2973337";

        /// <summary>
        /// Every Detect, Plan and Apply call and every bundle variable read goes through this
        /// application's Engine.
        /// </summary>
        private readonly BootstrapperApplication m_BootstrapperApp;
        /// <summary>
        /// Combined with the planned action when the complete page decides whether to show Launch,
        /// so an uninstall never offers it.
        /// </summary>
        private readonly bool m_CanLaunchNeo;

        /// <summary>
        /// The pages are created once and reused, so whatever state a page holds is still there
        /// when the user comes back to it.
        /// </summary>
        private readonly WizardStartViewModel m_StartPage;
        private readonly WizardInstallPropertiesViewModel m_InstallPropertiesPage;
        private readonly WizardWin81VerifyHotfixInstalledViewModel m_HotfixPage;
        private readonly WizardCheckFx35EnabledViewModel m_CheckFx35Page;
        private readonly WizardEnableNetFx35ViewModel m_EnableFx35Page;
        private readonly WizardDismExecuteViewModel m_DismPage;
        private readonly WizardRepairUninstallViewModel m_RepairUninstallPage;
        private readonly WizardNeoObsoleteViewModel m_ObsoletePage;
        private readonly WizardInstallExecuteViewModel m_InstallExecutePage;
        private readonly WizardUninstallExecuteViewModel m_UninstallExecutePage;
        private readonly WizardCloseApplicationViewModel m_CloseApplicationPage;
        private readonly WizardRestartRequiredViewModel m_RestartPage;
        private readonly WizardCompleteViewModel m_CompletePage;
        private readonly WizardInstallFailureViewModel m_FailurePage;

        private WizardViewModel m_CurrentPage;
        private bool m_IsLicenseTermsAgreed;
        private bool m_DefaultPropertiesLoaded;
        /// <summary>
        /// Set by RunDism and never cleared, so a second "still disabled" result after a DISM run
        /// goes to the failure page instead of offering the enable page again, which keeps the flow
        /// out of a loop.
        /// </summary>
        private bool m_DismHasRun;
        /// <summary>
        /// Null until the Windows 8.1 branch starts it; the hotfix page's Next stays disabled while
        /// it is null or still running.
        /// </summary>
        private Task<bool> m_HotfixTask;
        /// <summary>
        /// Written by Plan before the engine is asked, and read later by OnPlanComplete and
        /// OnApplyComplete to choose the header text, the execute page and the Launch option.
        /// </summary>
        private LaunchAction m_PlannedAction;
        /// <summary>
        /// Written on the UI thread just before the event is set and read on the engine thread just
        /// after its wait returns.
        /// </summary>
        private Result m_FilesInUseResult;
        /// <summary>
        /// Stays null when the engine never raised Error, so the failure page then has only the
        /// status code.
        /// </summary>
        private string m_ErrorMessage;

        /// <summary>
        /// canLaunchNeo tells whether the bundle installs the NEO DEV IDE that the complete page
        /// can launch.
        /// </summary>
        protected MainWindowBaseViewModel(BootstrapperApplication bootstrapperApplication, bool canLaunchNeo)
        {
            m_BootstrapperApp = bootstrapperApplication;
            m_CanLaunchNeo = canLaunchNeo;
            BrandHeader = new BrandHeaderViewModel(bootstrapperApplication);
            BundleName = BrandHeader.BundleName;
            // The same command backs both Cancel and Close buttons; both just close the window.
            var closeCommand = new RelayCommand(_ => OnCloseWindowCommand());
            CloseCommand = closeCommand;
            MinimizeCommand = new RelayCommand(_ => NeoBootstrapperApplication.WindowMinimizeAction());

            // One button view model per text, shared by the lists of several pages.
            var cancel = new WizardCommandViewModel(ApplicationTexts.Cancel, closeCommand);
            var close = new WizardCommandViewModel(ApplicationTexts.Close, closeCommand);

            m_StartPage = new WizardStartViewModel(this, ApplicationTexts.Install) { LicensePanel = new EulaConfirmViewModel(this) };
            // The predicate reads IsLicenseTermsAgreed each time WPF requeries, so Next enables as
            // soon as the licence is accepted.
            AddCommand(m_StartPage, ApplicationTexts.Next, new RelayCommand(_ => ShowInstallProperties(), _ => IsLicenseTermsAgreed));
            m_StartPage.WizardCommands.Add(cancel);

            m_InstallPropertiesPage = new WizardInstallPropertiesViewModel(bootstrapperApplication);
            AddCommand(m_InstallPropertiesPage, ApplicationTexts.Previous, new RelayCommand(_ => CurrentPage = m_StartPage));
            AddCommand(m_InstallPropertiesPage, ApplicationTexts.Next, new RelayCommand(_ => OnInstallPropertiesNext()));
            m_InstallPropertiesPage.WizardCommands.Add(cancel);

            m_HotfixPage = new WizardWin81VerifyHotfixInstalledViewModel();
            // Checking IsCompleted alone would throw before the task exists, hence the null test
            // first.
            AddCommand(m_HotfixPage, ApplicationTexts.Next, new RelayCommand(_ => OnHotfixNext(), _ => m_HotfixTask != null && m_HotfixTask.IsCompleted));
            m_HotfixPage.WizardCommands.Add(cancel);

            // No Next here: the page moves on by itself when the check's continuation runs.
            m_CheckFx35Page = new WizardCheckFx35EnabledViewModel();
            m_CheckFx35Page.WizardCommands.Add(cancel);

            // First command enables .NET 3.5 online through DISM, second asks for a local source
            // folder first.
            m_EnableFx35Page = new WizardEnableNetFx35ViewModel(new RelayCommand(_ => RunDism(new DismProcessRuntime().EnableNetFxOnlineAsync())),
                                                                new RelayCommand(_ => OnEnableOfflineCommand()));
            m_EnableFx35Page.WizardCommands.Add(cancel);

            m_DismPage = new WizardDismExecuteViewModel();
            m_DismPage.WizardCommands.Add(cancel);

            m_RepairUninstallPage = new WizardRepairUninstallViewModel(new RelayCommand(_ => Plan(LaunchAction.Repair)),
                                                                       new RelayCommand(_ => Plan(LaunchAction.Uninstall)));
            m_RepairUninstallPage.WizardCommands.Add(cancel);

            m_ObsoletePage = new WizardNeoObsoleteViewModel();
            m_ObsoletePage.WizardCommands.Add(close);

            // The execute pages get no buttons here.
            m_InstallExecutePage = new WizardInstallExecuteViewModel(bootstrapperApplication);
            m_UninstallExecutePage = new WizardUninstallExecuteViewModel(bootstrapperApplication);

            m_CloseApplicationPage = new WizardCloseApplicationViewModel();
            // Continue answers Retry so the engine tries again once the user has closed the
            // applications; Cancel answers Cancel.
            AddCommand(m_CloseApplicationPage, ApplicationTexts.Continue, new RelayCommand(_ => AnswerFilesInUse(Result.Retry)));
            AddCommand(m_CloseApplicationPage, ApplicationTexts.Cancel, new RelayCommand(_ => AnswerFilesInUse(Result.Cancel)));

            m_RestartPage = new WizardRestartRequiredViewModel(bootstrapperApplication);
            m_RestartPage.WizardCommands.Add(close);

            m_CompletePage = new WizardCompleteViewModel(bootstrapperApplication, new[] { close });
            m_FailurePage = new WizardInstallFailureViewModel(bootstrapperApplication, new[] { close });

            // The handlers are attached before Detect is called, so no engine result can arrive
            // without one.
            bootstrapperApplication.DetectComplete += OnDetectComplete;
            bootstrapperApplication.PlanComplete += OnPlanComplete;
            // IsInstallingBundle is true from ApplyBegin until OnApplyComplete clears it.
            bootstrapperApplication.ApplyBegin += (sender, args) => NeoBootstrapperApplication.IsInstallingBundle = true;
            bootstrapperApplication.ExecuteFilesInUse += OnExecuteFilesInUse;
            // The last engine error is kept for the failure page.
            bootstrapperApplication.Error += (sender, args) => m_ErrorMessage = args.ErrorMessage;
            bootstrapperApplication.ApplyComplete += OnApplyComplete;

            // CurrentPage stays null until OnDetectComplete sets it.
            bootstrapperApplication.Engine.Detect();
        }

        #region Properties

        public BrandHeaderViewModel BrandHeader { get; private set; }

        public string BundleName { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ICommand MinimizeCommand { get; private set; }

        /// <summary>
        /// The setter raises the change even when the same page is set again, and it is called from
        /// engine and task threads as well as from commands.
        /// </summary>
        public WizardViewModel CurrentPage
        {
            get
            {
                return m_CurrentPage;
            }
            set
            {
                m_CurrentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        public bool IsLicenseTermsAgreed
        {
            get
            {
                return m_IsLicenseTermsAgreed;
            }
            set
            {
                m_IsLicenseTermsAgreed = value;
                OnPropertyChanged("IsLicenseTermsAgreed");
            }
        }

        #endregion

        /// <summary>
        /// Static so the reboot watcher can marshal it to the UI dispatcher without an instance.
        /// </summary>
        public static void OnCloseWindowCommand()
        {
            NeoBootstrapperApplication.WindowCloseAction();
        }

        /// <summary>
        /// Appends, so a page's buttons keep the order of these calls.
        /// </summary>
        private static void AddCommand(WizardViewModel page, string displayName, RelayCommand command)
        {
            page.WizardCommands.Add(new WizardCommandViewModel(displayName, command));
        }

        #region Flow

        private void OnDetectComplete(object sender, DetectCompleteEventArgs args)
        {
            // A negative status is an engine failure and is checked first; an installed bundle
            // wins over the OS check, so maintenance is offered even on an older system, e.g.
            // version 6.0 with WixBundleInstalled 1 shows the repair/uninstall page.
            if (args.Status < 0)
                ShowFailure(args.Status);
            else if (m_BootstrapperApp.Engine.NumericVariables["WixBundleInstalled"] == 1)
                CurrentPage = m_RepairUninstallPage;
            // NEO DEV needs Windows 7 (6.1) or later.
            else if (Environment.OSVersion.Version < new Version(6, 1))
                CurrentPage = m_ObsoletePage;
            else
                CurrentPage = m_StartPage;
        }

        /// <summary>
        /// Reached from the start page's Next, which is enabled only after the licence is accepted.
        /// </summary>
        private void ShowInstallProperties()
        {
            // Loaded once, so going back to the start page keeps the user's choices.
            if (!m_DefaultPropertiesLoaded)
            {
                m_InstallPropertiesPage.LoadDefaultProperties();
                m_DefaultPropertiesLoaded = true;
            }
            CurrentPage = m_InstallPropertiesPage;
        }

        private void OnInstallPropertiesNext()
        {
            // The user's choices are applied before any branch, so they are in place whichever
            // path leads to Plan.
            m_InstallPropertiesPage.ApplyProperties();

            var version = Environment.OSVersion.Version;
            // Windows 8.1 (6.3) may carry the hotfix after which .NET 3.5 must be enabled again.
            if (version.Major == 6 && version.Minor == 3)
            {
                // The page is shown before the check starts, and the task comes back unstarted, so
                // it is started here after being stored for the Next predicate.
                CurrentPage = m_HotfixPage;
                m_HotfixTask = m_HotfixPage.VerifyHotfixIsInstalledAsync(Win81HotfixId);
                m_HotfixTask.Start();
            }
            // From Windows 8 (6.2) on, .NET 3.5 is an optional feature that may be off.
            else if (version >= new Version(6, 2))
                CheckNetFx35Enabled();
            else
                Plan(LaunchAction.Install);
        }

        /// <summary>
        /// IsFaulted is tested first because reading Result of a faulted task throws; an installed
        /// hotfix goes straight to an online DISM run, anything else to the ordinary .NET 3.5
        /// check.
        /// </summary>
        private void OnHotfixNext()
        {
            if (!m_HotfixTask.IsFaulted && m_HotfixTask.Result)
                RunDism(new DismProcessRuntime().EnableNetFxOnlineAsync());
            else
                CheckNetFx35Enabled();
        }

        private void CheckNetFx35Enabled()
        {
            // The continuation is attached before Start so it cannot miss completion; it decides
            // the next page.
            CurrentPage = m_CheckFx35Page;
            var task = m_CheckFx35Page.CheckNetFx35EnabledAsync();
            task.ContinueWith(OnCheckNetFx35Completed);
            task.Start();
        }

        /// <summary>
        /// E.g. first check returns false: enable page; after DISM it returns true: install is
        /// planned; after DISM it returns false again, or the check faults: DISM failure page.
        /// </summary>
        private void OnCheckNetFx35Completed(Task<bool> task)
        {
            // Still disabled after DISM has run once means DISM could not enable it.
            if (task.IsFaulted || (!task.Result && m_DismHasRun))
                ShowDismFailure();
            else if (task.Result)
                Plan(LaunchAction.Install);
            else
                CurrentPage = m_EnableFx35Page;
        }

        private void OnEnableOfflineCommand()
        {
            // The user picks the sources\sxs folder of the Windows installation media.
            var folderBrowser = new FolderBrowserHelper();
            // Only OK runs DISM; cancelling the dialog leaves the enable page showing.
            if (GetService<IFolderBrowserDialogService>().ShowDialog(folderBrowser) == DialogResult.OK)
                RunDism(new DismProcessRuntime().EnableNetFxOfflineAsync(folderBrowser.SelectedPath));
        }

        private void RunDism(Task<string> dismTask)
        {
            // Marked before the task's outcome is known, so even a DISM run whose output shows no
            // success counts for the second check.
            m_DismHasRun = true;
            CurrentPage = m_DismPage;
            // A faulted DISM task ends on the failure page; otherwise its output is shown and .NET
            // 3.5 is checked again, which now ends in Plan or the failure page.
            dismTask.ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        ShowDismFailure();
                        return;
                    }
                    m_DismPage.StandardOutput = task.Result;
                    CheckNetFx35Enabled();
                });
        }

        private void Plan(LaunchAction action)
        {
            // Stored before the engine is asked, since OnPlanComplete reads it.
            m_PlannedAction = action;
            m_BootstrapperApp.Engine.Plan(action);
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs args)
        {
            // A failed plan shows the failure page and returns before Apply is called.
            if (args.Status < 0)
            {
                ShowFailure(args.Status);
                return;
            }

            if (m_PlannedAction == LaunchAction.Uninstall)
            {
                CurrentPage = m_UninstallExecutePage;
            }
            else
            {
                // Any planned action other than Repair or Uninstall, i.e. Install, gets the
                // installing header.
                m_InstallExecutePage.ExecuteHeaderText = m_PlannedAction == LaunchAction.Repair
                                                             ? ApplicationTexts.RepairExecRepairing
                                                             : ApplicationTexts.InstallExecInstalling;
                CurrentPage = m_InstallExecutePage;
            }
            // Zero is passed as the parent window handle.
            m_BootstrapperApp.Engine.Apply(IntPtr.Zero);
        }

        /// <summary>
        /// Burn's thread waits here until the user answers on the close-applications page.
        /// </summary>
        private void OnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs args)
        {
            // The engine thread blocks on the shared event until a button on the
            // close-applications page calls AnswerFilesInUse; the AutoResetEvent releases this one
            // wait and resets, and the page that was showing is restored afterwards.
            var executePage = CurrentPage;
            CurrentPage = m_CloseApplicationPage;
            AutoBlockingEvent.WaitOne();
            args.Result = m_FilesInUseResult;
            CurrentPage = executePage;
        }

        private void AnswerFilesInUse(Result result)
        {
            // The answer is stored before Set so the woken engine thread reads the new value.
            m_FilesInUseResult = result;
            AutoBlockingEvent.Set();
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs args)
        {
            // The flag and quit result are updated before any page is chosen.
            NeoBootstrapperApplication.IsInstallingBundle = false;
            NeoBootstrapperApplication.EngineQuitResult = args.Status;

            // A required restart is handled before the status, so it gets the restart page even
            // when the status is nonzero.
            if (args.Restart == ApplyRestart.RestartRequired)
            {
                CurrentPage = m_RestartPage;
                var restart = m_BootstrapperApp.Command.Restart;
                // The page schedules its own reboot only when the engine's Command restart mode is
                // Automatic or Always; otherwise it waits for the user.
                if (restart == Restart.Automatic || restart == Restart.Always)
                    m_RestartPage.DelayedReboot(30000);
                // LongRunning gives the blocking wait its own thread instead of holding a pool
                // thread.
                Task.Factory.StartNew(CloseWindowOnReboot, TaskCreationOptions.LongRunning);
            }
            else if (args.Status == 0)
            {
                m_CompletePage.UpdateNeoInstallPath();
                // True only for a bundle that installs the IDE and only after install or repair.
                m_CompletePage.IsLaunchVisible = m_CanLaunchNeo && m_PlannedAction != LaunchAction.Uninstall;
                CurrentPage = m_CompletePage;
            }
            else
            {
                ShowFailure(args.Status);
            }
        }

        /// <summary>
        /// The restart page's reboot command sets the event once the restart is scheduled.
        /// </summary>
        private static void CloseWindowOnReboot()
        {
            // Waits on the same event the files-in-use handler uses, then closes on the UI thread
            // through the dispatcher, since the window belongs to that thread.
            AutoBlockingEvent.WaitOne();
            NeoBootstrapperApplication.Dispatcher.Invoke(new Action(OnCloseWindowCommand));
        }

        private void ShowFailure(int status)
        {
            // Passes the last engine error text along with the status, which may be null if no
            // Error event came.
            m_FailurePage.UpdateErrorInfo(status, m_ErrorMessage);
            CurrentPage = m_FailurePage;
        }

        private void ShowDismFailure()
        {
            // DISM failures have no engine status, so only the fixed message is set.
            m_FailurePage.ErrorMessage = ApplicationTexts.DismFailedEnableNetFx3;
            CurrentPage = m_FailurePage;
        }

        #endregion
    }
}
