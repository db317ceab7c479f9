/*
 * Code-behind for WizardStartView; its constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardStartView : UserControl
    {
        public WizardStartView()
        {
            InitializeComponent();
        }
    }
}
