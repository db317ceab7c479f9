/*
 * Step view model with no behaviour of its own; the base constructor gives it no bootstrapper and
 * no commands.
 */
namespace NeoBootstrapperApp.Wizard
{
    public class WizardNeoObsoleteViewModel : WizardViewModel
    {
        public WizardNeoObsoleteViewModel()
        {
        }
    }
}
