/*
 * Code-behind for WizardNeoObsoleteView; its constructor only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
    public partial class WizardNeoObsoleteView : UserControl
    {
        public WizardNeoObsoleteView()
        {
            InitializeComponent();
        }
    }
}
