/*
 * Code-behind for a wizard page view; its constructor only builds the XAML-declared layout and
 * adds no logic of its own.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardCheckFx35EnabledView.xaml
    /// </summary>
    public partial class WizardCheckFx35EnabledView
    {
        public WizardCheckFx35EnabledView()
        {
            this.InitializeComponent();
        }
    }
}
