/*
 * Code-behind for WizardRepairUninstallView; its constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardRepairUninstallView : UserControl
    {
        public WizardRepairUninstallView()
        {
            InitializeComponent();
        }
    }
}
