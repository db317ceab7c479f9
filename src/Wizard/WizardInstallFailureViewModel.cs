/*
 * Turns the outcome of a failed or cancelled run into the message shown on the failure page.
 * UpdateErrorInfo picks the text and stores it in ErrorMessage, which notifies the bound view. A
 * static flag shared by all instances decides whether cancellation wording wins.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Collections.Generic;

    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    using NeoBootstrapperApp.Localization;

    public class WizardInstallFailureViewModel : WizardViewModel
    {
        public WizardInstallFailureViewModel(BootstrapperApplication ba, IEnumerable<WizardCommandViewModel> commands = null)
            : base(ba, commands)
        {
        }

        #region Properties

        private string m_ErrorMessage;

        /// <summary>
        /// Display the result of the operation according to the given errorCode or errorMessage
        /// </summary>
        /// <param name="errorCode">The error code number</param>
        /// <param name="errorMessage">The error message string</param>
        public void UpdateErrorInfo(int errorCode, string errorMessage)
        {
            // Once the flag is set, errorCode and errorMessage are both ignored.
            if (InstallationCancelledByUser)
            {
                this.ErrorMessage = ApplicationTexts.InstallCancelledByUser;
            }
            else
            {
                // Example: errorCode 5 with a null message gives the localized prefix, a space,
                // then 5; a non-empty message is shown as is.
                this.ErrorMessage = string.IsNullOrEmpty(errorMessage) ? string.Format("{0} {1}", ApplicationTexts.SetupFailedErrorCode, errorCode) : errorMessage;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.m_ErrorMessage;
            }

            set
            {
                this.m_ErrorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
            }
        }

        public static bool InstallationCancelledByUser { get; set; }
        #endregion
    }
}
