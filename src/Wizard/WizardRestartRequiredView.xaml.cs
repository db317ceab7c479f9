/*
 * Code-behind for WizardRestartRequiredView; its constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardRestartRequiredView : UserControl
    {
        public WizardRestartRequiredView()
        {
            InitializeComponent();
        }
    }
}
