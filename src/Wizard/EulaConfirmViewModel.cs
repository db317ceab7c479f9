/*
 * Relays the license-agreement flag and a show-license command between the view and the shared
 * main window view model. IsLicenseTermsAgreed reads and writes that model's flag. A
 * PropertyObserver re-raises the model's change under this view model's property name so bindings
 * here refresh. The command calls the static action that the GUI path of
 * NeoBootstrapperApplication.Run sets up.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using NeoBootstrapperApp.Util;

namespace NeoBootstrapperApp.Wizard
{
    public class EulaConfirmViewModel : NotifyPropertyChangedBase
    {
        private readonly RelayCommand m_ShowLicenseCommand;
        private readonly MainWindowBaseViewModel m_Model;

        public EulaConfirmViewModel(MainWindowBaseViewModel model)
        {
            m_Model = model;
            // Enabled only while ShowEulaWindowAction is set, which happens only when the custom
            // window is shown.
            m_ShowLicenseCommand = new RelayCommand(_ => OnShowLicenseCommand(), _ => CanShowLicense);

            PropertyObserver = new PropertyObserver<MainWindowBaseViewModel>(model)
                .RegisterHandler(n => n.IsLicenseTermsAgreed, OnLicenseTermsAgreedChangedHandler);
        }

        private PropertyObserver<MainWindowBaseViewModel> PropertyObserver { get; set; }

        private void OnLicenseTermsAgreedChangedHandler(MainWindowBaseViewModel mainWindowBaseViewModel)
        {
            OnPropertyChanged("IsLicenseTermsAgreed");
        }

        private static void OnShowLicenseCommand()
        {
            NeoBootstrapperApplication.ShowEulaWindowAction();
        }

        private static bool CanShowLicense
        {
            get { return NeoBootstrapperApplication.ShowEulaWindowAction != null; }
        }

        public ICommand ShowLicenseCommand
        {
            get { return m_ShowLicenseCommand; }
        }

        public bool IsLicenseTermsAgreed
        {
            get
            {
                // A null model reads as agreed and ignores writes.
                return m_Model == null || m_Model.IsLicenseTermsAgreed;
            }
            set
            {
                if (m_Model != null)
                    m_Model.IsLicenseTermsAgreed = value;
            }
        }
    }
}
