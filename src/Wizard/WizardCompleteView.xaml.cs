/*
 * Code-behind for a wizard page view; its constructor only builds the layout declared in XAML.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardCompleteView.xaml
    /// </summary>
    public partial class WizardCompleteView
    {
        public WizardCompleteView()
        {
            this.InitializeComponent();
        }
    }
}
