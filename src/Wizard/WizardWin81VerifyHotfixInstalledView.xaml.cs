/*
 * Code-behind for WizardWin81VerifyHotfixInstalledView; its constructor only loads its XAML
 * content.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardWin81VerifyHotfixInstalledView : UserControl
    {
        public WizardWin81VerifyHotfixInstalledView()
        {
            InitializeComponent();
        }
    }
}
