using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// The default wizard: it installs NEO DEV, so the complete page can launch it.
    /// </summary>
    public class MainWindowViewModel : MainWindowBaseViewModel
    {
        public MainWindowViewModel(BootstrapperApplication bootstrapperApplication)
            : base(bootstrapperApplication, true)
        {
        }
    }
}
