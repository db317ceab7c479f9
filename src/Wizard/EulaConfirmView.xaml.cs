/*
 * Code-behind that only loads the XAML layout of EulaConfirmView.
 */
using System.Windows;
using System.Windows.Controls;

namespace NeoBootstrapperApp.Wizard
{
	public partial class EulaConfirmView : UserControl
	{
		public EulaConfirmView()
		{
			this.InitializeComponent();
		}
	}
}
