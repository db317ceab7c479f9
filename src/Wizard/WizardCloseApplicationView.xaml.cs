/*
 * Code-behind for a wizard page view; the constructor does nothing beyond building the layout
 * declared in XAML.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows.Controls;

    using NeoBootstrapperApp.Localization;

    /// <summary>
    /// Interaction logic for WizardCloseApplicationView.xaml
    /// </summary>
    public partial class WizardCloseApplicationView
    {
        public WizardCloseApplicationView()
        {
            this.InitializeComponent();
        }
    }
}
