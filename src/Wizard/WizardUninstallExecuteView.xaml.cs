/*
 * Code-behind for WizardUninstallExecuteView; its constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardUninstallExecuteView : UserControl
    {
        public WizardUninstallExecuteView()
        {
            InitializeComponent();
        }
    }
}
