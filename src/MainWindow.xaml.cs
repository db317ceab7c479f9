using System.Windows;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// The wizard window. Its DataContext is a MainWindowBaseViewModel, whose CurrentPage picks
    /// the page view through the window's data templates.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
