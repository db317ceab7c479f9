/*
 * Code-behind for a WPF window whose constructor only builds the layout declared in its XAML
 * through InitializeComponent.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Windows;
    using NeoBootstrapperApp.Deployment;

    /// <summary>
    /// Interaction logic for EulaWindow.xaml
    /// </summary>
    public partial class EulaWindow : Window
    {
        public EulaWindow()
        {
            this.InitializeComponent();
        }
    }
}
