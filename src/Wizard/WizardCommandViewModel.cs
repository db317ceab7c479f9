/*
 * Pairs a label with the RelayCommand it runs, so a wizard page can list its commands. DisplayName
 * raises a change notification when set, while Command can only be set inside the class.
 */
namespace NeoBootstrapperApp.Wizard
{
    public class WizardCommandViewModel : NotifyPropertyChangedBase
    {
        private string m_DisplayName;

        public WizardCommandViewModel(string displayName, RelayCommand command)
        {
            this.DisplayName = displayName;
            this.Command = command;
        }

        #region Properties

        public RelayCommand Command { get; private set; }

        public string DisplayName
        {
            get
            {
                return this.m_DisplayName;
            }

            set
            {
                this.m_DisplayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }

        #endregion
    }
}
