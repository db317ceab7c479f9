/*
 * Code-behind for a wizard page view; the constructor only calls InitializeComponent to build its
 * XAML layout.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardDismExecuteView.xaml
    /// </summary>
    public partial class WizardDismExecuteView
    {
        public WizardDismExecuteView()
        {
            this.InitializeComponent();
        }
    }
}
