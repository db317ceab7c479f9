/*
 * Code-behind for a wizard page view; its constructor only builds the layout declared in XAML,
 * with no extra logic.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardInstallFailureView.xaml
    /// </summary>
    public partial class WizardInstallFailureView
    {
        public WizardInstallFailureView()
        {
            this.InitializeComponent();
        }
    }
}
