using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NeoBootstrapperApp.Wizard
{
    public class WizardRestartRequiredViewModel : WizardViewModel
    {
        private readonly RelayCommand m_RebootCommand;

        /// <summary>
        /// Set when the user clicks reboot, so the timed path skips starting shutdown a second
        /// time.
        /// </summary>
        private bool m_UserInvokedReboot;

        public WizardRestartRequiredViewModel(BootstrapperApplication ba)
            : base(ba, null)
        {
            m_RebootCommand = new RelayCommand(_ => OnRebootCommand());
        }

        /// <summary>
        /// Kick off the delayed reboot
        /// </summary>
        /// <param name="milliseconds"></param>
        public void DelayedReboot(int milliseconds)
        {
            // The wait runs on a pool thread, and QuitAndReboot is sent back to the UI dispatcher.
            // The flag is checked only after the full wait, once.
            Task.Factory.StartNew(() =>
                {
                    //wait some time
                    System.Threading.Thread.Sleep(milliseconds);

                    //if the user has not invoked the reboot
                    if (!m_UserInvokedReboot)
                        NeoBootstrapperApplication.Dispatcher.Invoke(QuitAndReboot);

                }
            );
        }

        public ICommand RebootCommand
        {
            get { return m_RebootCommand; }
        }

        /// <summary>
        /// <para>Bootstrapper OnRebootCommand</para>
        /// </summary>
        private void OnRebootCommand()
        {
            m_UserInvokedReboot = true;
            QuitAndReboot();
            // Releases whatever waits on the shared blocking event, but only after the restart has
            // already been scheduled.
            MainWindowBaseViewModel.AutoBlockingEvent.Set();
        }

        /// <summary>
        /// Starts shutdown.exe with a forced restart after a 10 second delay,
        /// which gives the bootstrapper time to exit first.
        /// </summary>
        private void QuitAndReboot()
        {
            //start a delayed restart that gives the bootstrapper time to shutdown.
            Process.Start("shutdown.exe", @"/r /f /t 10");
        }
    }
}
