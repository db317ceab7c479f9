using System.Windows;

namespace NeoBootstrapperApp.Wizard
{
    using System.Collections.Generic;

    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Progress page for the apply phase. It mirrors engine events into bound properties and turns
    /// a confirmed user cancel into Result.Cancel.
    /// </summary>
    public class WizardInstallExecuteViewModel : WizardViewModel
    {
        #region Public Constructors

        public WizardInstallExecuteViewModel(BootstrapperApplication bootstrapperApplication, IEnumerable<WizardCommandViewModel> commands = null)
            : base(bootstrapperApplication, commands)
        {
            // Stays true until the first package begins, so the view can show a waiting state
            // before any progress arrives.
            this.IsWaitingToStart = true;

            var cancelCommand = new RelayCommand(_ => this.OnCancelCommand());
            this.HookupEvents();

            // Cancel is added after the base constructor has filled WizardCommands, so it appears
            // after any commands passed in.
            this.WizardCommands.Add(new WizardCommandViewModel(ApplicationTexts.Cancel, cancelCommand)); // Add the Cancel command
            // Written to the field, not the property. No view is bound yet, so no change event is
            // needed.
            this.m_ExecuteHeaderText = ApplicationTexts.InstallExecInstalling; // Match install action with default wizard page
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Static, so one request is shared by every instance and by ExecuteProgressCancelRequest.
        /// It is cleared once it has been passed to the engine.
        /// </summary>
        private static bool m_UserCancelRequest;

        #endregion

        #region Public Properties

        public static bool ExecuteProgressCancelRequest
        {
            get
            {
                return m_UserCancelRequest;
            }

            set
            {
                m_UserCancelRequest = value;
            }
        }

        /// <summary>
        /// Static and read on each progress callback. Setting it makes every later callback request
        /// Restart.
        /// </summary>
        public static bool ExecuteProgressRestartRequest { get; set; }

        #endregion

        #region Properties

        private int m_CurrentPackageProgress;
        private int m_OverallProgress;
        private string m_CurrentPackageInstalling;
        private string m_MsiMessage;
        private bool m_IsWaitingToStart;
        private string m_ExecuteHeaderText;

        public int CurrentPackageProgress
        {
            get
            {
                return this.m_CurrentPackageProgress;
            }

            set
            {
                this.m_CurrentPackageProgress = value;
                this.OnPropertyChanged("CurrentPackageProgress");
            }
        }

        public int OverallProgress
        {
            get
            {
                return this.m_OverallProgress;
            }

            set
            {
                this.m_OverallProgress = value;
                this.OnPropertyChanged("OverallProgress");
            }
        }

        public string ExecuteHeaderText
        {
            get
            {
                return this.m_ExecuteHeaderText;
            }

            set
            {
                this.m_ExecuteHeaderText = value;
                this.OnPropertyChanged("ExecuteHeaderText");
            }
        }

        public string CurrentPackageInstalling
        {
            get
            {
                return this.m_CurrentPackageInstalling;
            }

            set
            {
                this.m_CurrentPackageInstalling = value;
                this.OnPropertyChanged("CurrentPackageInstalling");
            }
        }

        public string MsiMessage
        {
            get
            {
                return this.m_MsiMessage;
            }

            set
            {
                this.m_MsiMessage = value;
                this.OnPropertyChanged("MsiMessage");
            }
        }

        public bool IsWaitingToStart
        {
            get
            {
                return this.m_IsWaitingToStart;
            }

            set
            {
                this.m_IsWaitingToStart = value;
                this.OnPropertyChanged("IsWaitingToStart");
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// This method subscribes to events triggered by the bootstrapper application
        /// </summary>
        private void HookupEvents()
        {
            this.BootstrapperApp.ExecutePackageBegin += this.OnExecutePackageBegin;
            this.BootstrapperApp.ExecutePackageComplete += this.OnExecutePackageComplete;
            this.BootstrapperApp.ExecuteProgress += this.OnExecuteProgress;
            this.BootstrapperApp.ExecuteMsiMessage += this.OnExecuteMsiMessage;
            this.BootstrapperApp.ApplyComplete += this.OnApplyComplete;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for execute progress. Updates the progress bars and passes pending cancel or restart requests to the engine
        /// </summary>
        /// <param name="sender">The object that is publishing this event</param>
        /// <param name="executeProgressEventArgs">The WiX Bootstrapper event args object</param>
        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs executeProgressEventArgs)
        {
            // The percentages come straight from the engine and update the bound progress bars.
            this.CurrentPackageProgress = executeProgressEventArgs.ProgressPercentage; // Update local control
            this.OverallProgress = executeProgressEventArgs.OverallPercentage; // Update local control

            // The engine reads Result when this handler returns. The flag is cleared after one
            // use, so one confirmation cancels once.
            if (m_UserCancelRequest)
            {
                executeProgressEventArgs.Result = Result.Cancel;
                m_UserCancelRequest = false;
            }

            // Checked after cancel, so when both are set, Restart replaces Cancel.
            if (ExecuteProgressRestartRequest)
            {
                executeProgressEventArgs.Result = Result.Restart;
            }
        }

        /// <summary>
        /// This only records the request. Cancel reaches the engine at the next progress callback,
        /// so packages that report no progress are not interrupted.
        /// </summary>
        private void OnCancelCommand()
        {
            var result = MessageBox.Show(ApplicationTexts.AreYouSureYouWantToCancel, ApplicationTexts.Cancel, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                m_UserCancelRequest = true;
                // Makes the failure page show the cancel text instead of an error code.
                WizardInstallFailureViewModel.InstallationCancelledByUser = true;
            }
        }

        /// <summary>
        /// Event handler for when the apply completes. We use that to send the OverallPercentage to its final value of 100
        /// </summary>
        /// <param name="sender">The object that is publishing this event</param>
        /// <param name="applyCompleteEventArgs">The WiX Bootstrapper event args object</param>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs applyCompleteEventArgs)
        {
            // Runs whatever the apply status, so the bar ends full even after a failure or cancel.
            this.OverallProgress = 100;
        }

        /// <summary>
        /// Event handler for Msi messages. We use that to display the current install or uninstall message
        /// </summary>
        /// <param name="sender">The object that is publishing this event</param>
        /// <param name="executeMsiMessageEventArgs">The WiX Bootstrapper event args object</param>
        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs executeMsiMessageEventArgs)
        {
            this.MsiMessage = executeMsiMessageEventArgs.Message;
        }

        /// <summary>
        /// Event handler for when a package completes. We use that to send the CurrentPackageProgress to its final value of 100
        /// </summary>
        /// <param name="sender">The object that is publishing this event</param>
        /// <param name="executePackageCompleteEventArgs">The WiX Bootstrapper event args object</param>
        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs executePackageCompleteEventArgs)
        {
            // Fills the package bar even when the last progress callback reported less.
            this.CurrentPackageProgress = 100;
        }

        /// <summary>
        /// Shows a friendly package name and resets the package bar for the new package.
        /// </summary>
        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs executePackageBeginEventArgs)
        {
            var packageName = string.Empty;

            // Without the property table, the package label stays empty instead of showing the id.
            if (NeoBootstrapperApplication.WixPackageProperties != null)
            {
                // Known ids map to their stored name; unknown ids are shown as they are.
                packageName = NeoBootstrapperApplication.WixPackageProperties.ContainsKey(executePackageBeginEventArgs.PackageId)
                                   ? NeoBootstrapperApplication.WixPackageProperties[executePackageBeginEventArgs.PackageId]
                                   : executePackageBeginEventArgs.PackageId;
            }

            this.CurrentPackageInstalling = packageName;
            this.CurrentPackageProgress = 0;
            this.IsWaitingToStart = false;
        }

        #endregion
    }
}
