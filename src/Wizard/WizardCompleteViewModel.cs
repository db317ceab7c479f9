using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Security.Principal;
using System;
using System.Collections.Generic;

namespace NeoBootstrapperApp.Wizard
{
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    using NeoBootstrapperApp.Deployment;
    using NeoBootstrapperApp.Localization;
    using NeoBootstrapperApp.Services;

    /// <summary>
    /// Final page. It launches the installed NeoIDE.exe and then closes the installer.
    /// </summary>
    public class WizardCompleteViewModel : WizardViewModel
    {
        #region Public Constructors

        public WizardCompleteViewModel(BootstrapperApplication bootstrapperApplication, IEnumerable<WizardCommandViewModel> commands = null)
            : base(bootstrapperApplication, commands)
        {
            this.NeoPath = this.GetNeoFullFilePath();
            // Shown in the completion message; the fixed text is used when the engine has no
            // WixBundleName variable.
            this.BundleName = bootstrapperApplication.Engine.StringVariables.Contains("WixBundleName") ? bootstrapperApplication.Engine.StringVariables["WixBundleName"] : "Failed to get bundle name";

            // The launch button is enabled only while the computed path points to an existing
            // file.
            this.m_LaunchAndCloseCommand = new RelayCommand(_ => this.OnLaunchCommand(), _ => this.CanLaunchCommand);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call after the install folder changes, because the path is computed once in the
        /// constructor.
        /// </summary>
        public void UpdateNeoInstallPath()
        {
            this.NeoPath = this.GetNeoFullFilePath();
        }

        #endregion

        #region Properties

        private string m_NeoPath;
        private readonly RelayCommand m_LaunchAndCloseCommand;
        private bool m_IsLaunchVisible;

        public bool IsLaunchVisible
        {
            get
            {
                return this.m_IsLaunchVisible;
            }

            set
            {
                this.m_IsLaunchVisible = value;
                this.OnPropertyChanged("IsLaunchVisible");
            }
        }

        public string NeoPath
        {
            get
            {
                return this.m_NeoPath;
            }

            set
            {
                this.m_NeoPath = value;
                this.OnPropertyChanged("NeoPath");
            }
        }

        public ICommand LaunchAndCloseCommand
        {
            get { return this.m_LaunchAndCloseCommand; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The folder chosen in the wizard wins over the engine variable. With neither, the result
        /// is "\Bin\NeoIDE.exe", which CanLaunchCommand rejects unless that file exists.
        /// </summary>
        private string GetNeoFullFilePath()
        {
            var neoInstallFolder = !string.IsNullOrEmpty(NeoBootstrapperApplication.NeoInstallFolder)
                                       ? NeoBootstrapperApplication.NeoInstallFolder
                                       : BootstrapperApp.Engine.StringVariables.Contains(NeoBootstrapperApplication.BurnBundleProductFolder)
                                             ? BootstrapperApp.Engine.FormatString(BootstrapperApp.Engine.StringVariables[NeoBootstrapperApplication.BurnBundleProductFolder])
                                             : string.Empty;

            return string.Format(@"{0}\Bin\NeoIDE.exe", neoInstallFolder);
        }

        /// <summary>
        /// Any failure is reported in a message box, and the installer closes either way.
        /// </summary>
        private void OnLaunchCommand()
        {
            string procStartFailMessage = ApplicationTexts.ProcStartFailMessage;
            try
            {
                // if installer is already running as admin, NeoIDE inherits the admin privileges so we need to either elevate (possibly controversial) 
                // or issue the command below using Explorer - the cleanest way out #2 - use Explorer
                if (this.IsRunningAsAdministrator())
                {
                    var startInfo = new ProcessStartInfo { FileName = "explorer.exe", Arguments = this.m_NeoPath, UseShellExecute = true };
                    Process.Start(startInfo);
                }
                else
                {
                    Process.Start(this.m_NeoPath);
                }
            }
            catch (Win32Exception wex)
            {
                // This error might be thrown if the path points to a file extension that is not mapped to an application.
                NotifyPropertyChangedBase.GetService<IMessageBoxService>().Show(wex.Message, procStartFailMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (FileNotFoundException fex)
            {
                // This exception is thrown if the file does not exist.
                NotifyPropertyChangedBase.GetService<IMessageBoxService>().Show(fex.Message, procStartFailMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (ObjectDisposedException ox)
            {
                // This exception is thrown if the process object has been disposed. 
                NotifyPropertyChangedBase.GetService<IMessageBoxService>().Show(ox.Message, procStartFailMessage, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Close the installer whether we failed or succeeded to open NeoIDE
                MainWindowBaseViewModel.OnCloseWindowCommand();
            }
        }

        /// <summary>
        /// With UAC, this is true only when the process holds an elevated token, not just for
        /// accounts in the Administrators group.
        /// </summary>
        private bool IsRunningAsAdministrator()
        {
            var id = WindowsIdentity.GetCurrent();

            if (id == null) return false;

            var roleChecker = new WindowsPrincipal(id);
            return roleChecker.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Checked again whenever the command queries CanExecute, so a file removed later disables
        /// launch.
        /// </summary>
        private bool CanLaunchCommand
        {
            get
            {
                return !string.IsNullOrEmpty(this.m_NeoPath) && File.Exists(this.m_NeoPath);
            }
        }

        private string m_BundleName;

        /// <summary>
        /// Name of the product bundle. Used to display the message: [BundleName] is installed and ready to use. Do you want to launch now?
        /// </summary>
        public string BundleName
        {
            get
            {
                return this.m_BundleName;
            }
            private set
            {
                this.m_BundleName = value;
                this.OnPropertyChanged("BundleName");
            }
        }
        #endregion
    }
}
