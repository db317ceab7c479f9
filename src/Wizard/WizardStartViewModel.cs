/*
 * Supplies the start step's text: the bundle name copied from the main view model and a localized
 * sentence naming the requested action.
 */
using System;
using System.Globalization;
using NeoBootstrapperApp.Localization;

namespace NeoBootstrapperApp.Wizard
{
    public class WizardStartViewModel : WizardViewModel
    {
        private NotifyPropertyChangedBase m_LicensePanel;

        private string m_BundleName;

        readonly String m_ActionDisplayName;

        public WizardStartViewModel(MainWindowBaseViewModel mainViewModel, string actionDisplayName)
        {
            if (mainViewModel == null)
                throw new ArgumentNullException("mainViewModel");

            if (actionDisplayName == null)
                throw new ArgumentException("actionDisplayName");

            // The name is copied once at construction, so later changes to the main view model's
            // BundleName do not reach this step.
            BundleName = mainViewModel.BundleName;
            // A fixed en-US culture keeps lowercasing independent of the user's culture, so
            // "Install" always becomes "install".
            m_ActionDisplayName = actionDisplayName.ToLower(CultureInfo.GetCultureInfo("en-US"));
        }

        public NotifyPropertyChangedBase LicensePanel
        {
            get
            {
                return m_LicensePanel;
            }
            set
            {
                m_LicensePanel = value;
                OnPropertyChanged("LicensePanel");
            }
        }

        public string ThisWillInstall
        {
            // The text is built on each read from the localized format string, and since the
            // action never changes after construction, no change notification is needed.
            get { return string.Format(ApplicationTexts.StartViewThisWillInstall, m_ActionDisplayName); }
        }

        public string BundleName
        {
            get
            {
                return m_BundleName;
            }

            private set
            {
                m_BundleName = value;
                OnPropertyChanged("BundleName");
            }
        }
    }
}
