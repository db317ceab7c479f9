/*
 * Exposes two commands supplied by the caller, one for the online path and one for the offline
 * path. The view model only stores and returns them, so their behavior belongs to whoever
 * constructs it.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Input;

    public class WizardEnableNetFx35ViewModel : WizardViewModel
    {
        readonly RelayCommand m_EnableOnlineCommand;
        readonly RelayCommand m_EnableOfflineCommand;

        public WizardEnableNetFx35ViewModel(RelayCommand onlineCommand, RelayCommand offlineCommand)
        {
            this.m_EnableOnlineCommand = onlineCommand;
            this.m_EnableOfflineCommand = offlineCommand;
        }

        #region Properties

        public ICommand EnableOnlineCommand
        {
            get { return this.m_EnableOnlineCommand; }
        }

        public ICommand EnableOfflineCommand
        {
            get { return this.m_EnableOfflineCommand; }
        }

        #endregion
    }
}
