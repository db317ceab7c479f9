/*
 * Holds the output text of an execution wizard page. StandardOutput starts as a localized message
 * and raises a change notification each time it is replaced, so bound views refresh.
 */
namespace NeoBootstrapperApp.Wizard
{
    using NeoBootstrapperApp.Localization;

    public class WizardDismExecuteViewModel : WizardViewModel
    {
        private string m_StandardOutput;

        public WizardDismExecuteViewModel()
        {
            this.StandardOutput = ApplicationTexts.NetFxExecuteMessage;
        }

        #region Properties

        public string StandardOutput
        {
            get
            {
                return this.m_StandardOutput;
            }

            set
            {
                this.m_StandardOutput = value;
                this.OnPropertyChanged("StandardOutput");
            }
        }

        #endregion
    }
}
