/*
 * Code-behind for a wizard page view; the constructor only calls InitializeComponent to build the
 * XAML-declared layout.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardInstallExecuteView.xaml
    /// </summary>
    public partial class WizardInstallExecuteView
    {
        public WizardInstallExecuteView()
        {
            this.InitializeComponent();
        }
    }
}
