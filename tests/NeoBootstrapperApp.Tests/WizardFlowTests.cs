/*
 * Drives MainWindowViewModel and RuntimeMainWindowViewModel through the callbacks Burn would make,
 * checking the pages, engine calls and texts for repair, uninstall, failed plan, cancel, files in
 * use, restart and the licence checkbox. Each test gets a fresh TestEngine set up as an installed
 * bundle and resets the static flags one wizard run leaves behind. Parallel runs are turned off
 * for the assembly because those flags and the blocking event are process-wide.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Localization;
using NeoBootstrapperApp.Wizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NeoBootstrapperApp.Tests
{
    /// <summary>
    /// Drives the wizard as Burn does: the application comes from WiX's factory, and the engine's
    /// callbacks are made on the application's IBootstrapperApplication side.
    /// </summary>
    public class WizardFlowTests
    {
        /// <summary>
        /// The unchecked cast makes it negative, as engine failure statuses are.
        /// </summary>
        private const int ErrorInstallFailure = unchecked((int)0x80070643);

        private readonly TestEngine m_Engine = new TestEngine();

        public WizardFlowTests()
        {
            // PRODUCTFOLDER refers to ProgramFiles64Folder, so FormatString expands it to the
            // folder behind the IDE path the repair test expects.
            m_Engine.StringVariables["WixBundleName"] = "NEO DEV";
            m_Engine.StringVariables["WixBundleVersion"] = "4.2.0";
            m_Engine.StringVariables["ProgramFiles64Folder"] = @"C:\Program Files\";
            m_Engine.StringVariables["PRODUCTFOLDER"] = @"[ProgramFiles64Folder]NEO DEV";
            // Makes detection go to the repair/uninstall page.
            m_Engine.NumericVariables["WixBundleInstalled"] = 1;
            // The static state that one run of the wizard leaves behind.
            NeoBootstrapperApplication.NeoInstallFolder = null;
            WizardInstallFailureViewModel.InstallationCancelledByUser = false;
            WizardInstallExecuteViewModel.ExecuteProgressCancelRequest = false;
        }

        /// <summary>
        /// The constructor only records Detect; raising DetectComplete with 0 then lets the model
        /// choose its first page.
        /// </summary>
        private MainWindowBaseViewModel StartMaintenance(out IBootstrapperApplication burn, bool runtime = false)
        {
            var application = TestEngine.CreateApplication(m_Engine);
            burn = application;
            MainWindowBaseViewModel model = runtime
                                                ? (MainWindowBaseViewModel)new RuntimeMainWindowViewModel(application)
                                                : new MainWindowViewModel(application);
            Assert.Equal(new[] { "Detect" }, m_Engine.Calls);
            burn.OnDetectComplete(0);
            return model;
        }

        /// <summary>
        /// Leaves the model on an execute page with Plan and Apply recorded and ApplyBegin raised.
        /// </summary>
        private MainWindowBaseViewModel StartExecuting(out IBootstrapperApplication burn, bool uninstall)
        {
            var model = StartMaintenance(out burn);
            var page = Assert.IsType<WizardRepairUninstallViewModel>(model.CurrentPage);
            (uninstall ? page.UninstallCommand : page.RepairCommand).Execute(null);
            burn.OnPlanComplete(0);
            burn.OnApplyBegin();
            return model;
        }

        [Fact]
        public void FactoryCreatesTheApplicationFromTheShippedConfig()
        {
            var command = new Command();
            var application = new BootstrapperApplicationFactory().Create(m_Engine, ref command);

            Assert.IsType<NeoBootstrapperApplication>(application);
        }

        /// <summary>
        /// The IDE bundle shows Launch after repair; the runtime bundle does not.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void RepairOfAnInstalledBundleEndsOnTheCompletePage(bool runtime, bool launchVisible)
        {
            IBootstrapperApplication burn;
            var model = StartMaintenance(out burn, runtime);

            Assert.IsType<WizardRepairUninstallViewModel>(model.CurrentPage).RepairCommand.Execute(null);
            Assert.Equal("Plan Repair", m_Engine.Calls.Last());

            burn.OnPlanComplete(0);
            Assert.Equal("Apply", m_Engine.Calls.Last());
            var execute = Assert.IsType<WizardInstallExecuteViewModel>(model.CurrentPage);
            Assert.Equal(ApplicationTexts.RepairExecRepairing, execute.ExecuteHeaderText);

            burn.OnApplyBegin();
            // Package and overall progress reach the execute page unchanged.
            burn.OnExecuteProgress("NeoDev", 50, 25);
            Assert.Equal(50, execute.CurrentPackageProgress);
            Assert.Equal(25, execute.OverallProgress);

            burn.OnApplyComplete(0, ApplyRestart.None);
            var complete = Assert.IsType<WizardCompleteViewModel>(model.CurrentPage);
            // PRODUCTFOLDER expanded, with Bin\NeoIDE.exe added.
            Assert.Equal(@"C:\Program Files\NEO DEV\Bin\NeoIDE.exe", complete.NeoPath);
            Assert.Equal(launchVisible, complete.IsLaunchVisible);
        }

        [Fact]
        public void UninstallThatFailsShowsTheEngineError()
        {
            IBootstrapperApplication burn;
            var model = StartExecuting(out burn, true);
            // Calls[0] is Detect, so the plan is the second call.
            Assert.Equal("Plan Uninstall", m_Engine.Calls[1]);
            Assert.IsType<WizardUninstallExecuteViewModel>(model.CurrentPage);

            // The Error callback's message is what the failure page later shows.
            burn.OnError(ErrorType.WindowsInstaller, "NeoDev", 1603, "Fatal error during installation.", 0, 0, new string[0], 0);
            burn.OnApplyComplete(ErrorInstallFailure, ApplyRestart.None);

            var failure = Assert.IsType<WizardInstallFailureViewModel>(model.CurrentPage);
            Assert.Equal("Fatal error during installation.", failure.ErrorMessage);
        }

        [Fact]
        public void FailedPlanShowsTheErrorCodeAndAppliesNothing()
        {
            IBootstrapperApplication burn;
            var model = StartMaintenance(out burn);
            Assert.IsType<WizardRepairUninstallViewModel>(model.CurrentPage).RepairCommand.Execute(null);

            burn.OnPlanComplete(ErrorInstallFailure);

            var failure = Assert.IsType<WizardInstallFailureViewModel>(model.CurrentPage);
            // No Error came before, so the message is the error-code text followed by the status.
            Assert.Equal(ApplicationTexts.SetupFailedErrorCode + " " + ErrorInstallFailure, failure.ErrorMessage);
            Assert.DoesNotContain("Apply", m_Engine.Calls);
        }

        [Fact]
        public void ConfirmedCancelIsAnsweredOnceAndShownOnTheFailurePage()
        {
            IBootstrapperApplication burn;
            var model = StartExecuting(out burn, true);

            // What the execute page's Cancel button sets once the user confirms.
            WizardInstallExecuteViewModel.ExecuteProgressCancelRequest = true;
            WizardInstallFailureViewModel.InstallationCancelledByUser = true;
            // Only the first progress callback after the confirmation answers Cancel.
            Assert.Equal(Result.Cancel, burn.OnExecuteProgress("NeoDev", 10, 10));
            Assert.NotEqual(Result.Cancel, burn.OnExecuteProgress("NeoDev", 20, 20));

            // The cancelled-by-user flag makes the failure page show the cancel text instead of
            // the code.
            burn.OnApplyComplete(unchecked((int)0x80070642), ApplyRestart.None);
            var failure = Assert.IsType<WizardInstallFailureViewModel>(model.CurrentPage);
            Assert.Equal(ApplicationTexts.InstallCancelledByUser, failure.ErrorMessage);
        }

        [Fact]
        public async Task FilesInUseWaitForTheUserAndContinueRetries()
        {
            IBootstrapperApplication burn;
            var model = StartExecuting(out burn, false);

            // Runs the callback on another thread, as Burn would, since it blocks until the user
            // answers.
            var burnThread = Task.Run(() => burn.OnExecuteFilesInUse("NeoDev", 1, new[] { "NeoIDE.exe" }));
            // Waits up to 5000 ms for the close-applications page; the callback must still be
            // blocked.
            Assert.True(SpinWait.SpinUntil(() => model.CurrentPage is WizardCloseApplicationViewModel, 5000));
            Assert.False(burnThread.IsCompleted);

            // Continue calls AnswerFilesInUse with Retry, which releases the waiting thread.
            model.CurrentPage.WizardCommands.Single(c => c.DisplayName == ApplicationTexts.Continue).Command.Execute(null);

            // WhenAny with a delay makes a missed release fail after 5000 ms instead of hanging.
            Assert.Same(burnThread, await Task.WhenAny(burnThread, Task.Delay(5000)));
            Assert.Equal(Result.Retry, await burnThread);
            // The execute page showing before the question is restored.
            Assert.IsType<WizardInstallExecuteViewModel>(model.CurrentPage);
        }

        [Fact]
        public void RestartRequiredShowsTheRestartPage()
        {
            IBootstrapperApplication burn;
            var model = StartExecuting(out burn, false);

            burn.OnApplyComplete(0, ApplyRestart.RestartRequired);

            Assert.IsType<WizardRestartRequiredViewModel>(model.CurrentPage);
        }

        [Fact]
        public void LicenceCheckboxFollowsTheMainWindow()
        {
            IBootstrapperApplication burn;
            var model = StartMaintenance(out burn);
            // Both objects are read and written to check that the value is mirrored in both
            // directions.
            var eula = new EulaConfirmViewModel(model);
            var changes = new List<string>();
            eula.PropertyChanged += (sender, args) => changes.Add(args.PropertyName);

            eula.IsLicenseTermsAgreed = true;
            Assert.True(model.IsLicenseTermsAgreed);
            model.IsLicenseTermsAgreed = false;
            Assert.False(eula.IsLicenseTermsAgreed);

            // The panel raises one change for its own set and one when the model's value changes.
            Assert.Equal(new[] { "IsLicenseTermsAgreed", "IsLicenseTermsAgreed" }, changes);
        }
    }
}
