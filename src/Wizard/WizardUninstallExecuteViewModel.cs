/*
 * Backs the uninstall progress step by listening to bootstrapper engine events. When a package
 * begins, its display name is shown with indeterminate progress; MSI messages appear as text, and
 * package completion sets Progress to 100. Each progress event is where a confirmed user cancel is
 * passed back to the engine. The Cancel command only sets a flag after a Yes answer, and the
 * engine sees it at its next progress callback.
 */
using System.Windows;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Localization;

namespace NeoBootstrapperApp.Wizard
{
    public class WizardUninstallExecuteViewModel : WizardViewModel
    {
        private string m_CurrentPackageInstalling;

        private string m_MsiMessage;

        private bool m_ProgressIndeterminate;

        private int m_Progress;

        private bool m_UserCancelRequest;

        public WizardUninstallExecuteViewModel(BootstrapperApplication ba)
            : base(ba)
        {
            // Subscribes in the constructor, so the bootstrapper passed in must not be null.
            HookupEvents();

            var cancelCommand = new RelayCommand(_ => OnCancelCommand());
            // Adds the command to the inherited WizardCommands list so the step exposes a Cancel
            // action.
            WizardCommands.Add(new WizardCommandViewModel("Cancel", cancelCommand));
        }

        public string CurrentPackageInstalling
        {
            get
            {
                return m_CurrentPackageInstalling;
            }
            set
            {
                m_CurrentPackageInstalling = value;
                OnPropertyChanged("CurrentPackageInstalling");
            }
        }

        public string MsiMessage
        {
            get
            {
                return m_MsiMessage;
            }
            set
            {
                m_MsiMessage = value;
                OnPropertyChanged("MsiMessage");
            }
        }

        public bool ProgressIndeterminate
        {
            get
            {
                return m_ProgressIndeterminate;
            }
            set
            {
                m_ProgressIndeterminate = value;
                OnPropertyChanged("ProgressIndeterminate");
            }
        }

        public int Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                m_Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private void HookupEvents()
        {
            BootstrapperApp.ExecuteMsiMessage += OnExecuteMsiMessage;
            BootstrapperApp.ExecutePackageBegin += OnExecutePackageBegin;
            BootstrapperApp.ExecutePackageComplete += (sender, args) =>
            {
                ProgressIndeterminate = false;
                // Only completion sets a value, so the bar jumps from indeterminate straight to
                // 100 for each package.
                Progress = 100;
            };
            BootstrapperApp.ExecuteProgress += (sender, args) =>
            {
                if (m_UserCancelRequest)
                {
                    // The cancel is answered once and the flag cleared, so a later request needs a
                    // new confirmation.
                    args.Result = Result.Cancel;
                    m_UserCancelRequest = false;
                }
            };
        }

        private void OnCancelCommand()
        {
            // The box is modal and blocks; only a Yes answer records the request.
            MessageBoxResult mbxResult = MessageBox.Show(ApplicationTexts.AreYouSureYouWantToCancel, ApplicationTexts.Cancel, MessageBoxButton.YesNo);
            if (mbxResult == MessageBoxResult.Yes)
            {
                m_UserCancelRequest = true;
                // Also marks the cancel on WizardInstallFailureViewModel, before the engine has
                // acted on it.
                WizardInstallFailureViewModel.InstallationCancelledByUser = true;
            }
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs executePackageBeginEventArgs)
        {
            string pkg = string.Empty;
            if (NeoBootstrapperApplication.WixPackageProperties != null)
            {
                // Maps the package id to its display name when the id is listed, or else shows the
                // raw id; with no property table, the name is empty.
                pkg = NeoBootstrapperApplication.WixPackageProperties.ContainsKey(executePackageBeginEventArgs.PackageId)
                          ? NeoBootstrapperApplication.WixPackageProperties[executePackageBeginEventArgs.PackageId]
                          : executePackageBeginEventArgs.PackageId;
            }
            CurrentPackageInstalling = pkg;
            ProgressIndeterminate = true;
        }

        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs executeMsiMessageEventArgs)
        {
            MsiMessage = executeMsiMessageEventArgs.Message;
        }

    }
}
