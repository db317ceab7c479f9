/*
 * Code-behind for a wizard page view; its constructor only calls InitializeComponent to build the
 * layout declared in its XAML.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardInstallPropertiesView.xaml
    /// </summary>
    public partial class WizardInstallPropertiesView
    {
        public WizardInstallPropertiesView()
        {
            this.InitializeComponent();
        }
    }
}
