/*
 * A wizard page view model that adds nothing to its WizardViewModel base.
 */
namespace NeoBootstrapperApp.Wizard
{
    public class WizardCloseApplicationViewModel : WizardViewModel
    {
        public WizardCloseApplicationViewModel() : base()
        {
        }
    }
}
