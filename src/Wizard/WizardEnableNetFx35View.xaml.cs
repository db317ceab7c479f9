/*
 * Code-behind for a wizard page view; its constructor does nothing but build the layout declared
 * in XAML.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardEnableNetFx35View.xaml
    /// </summary>
    public partial class WizardEnableNetFx35View
    {
        public WizardEnableNetFx35View()
        {
            this.InitializeComponent();
        }
    }
}
