using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// The wizard of the runtime bundle (WixBundleTag RUNTIME). It installs no NEO DEV IDE, so its
    /// complete page never offers Launch.
    /// </summary>
    public class RuntimeMainWindowViewModel : MainWindowBaseViewModel
    {
        public RuntimeMainWindowViewModel(BootstrapperApplication bootstrapperApplication)
            : base(bootstrapperApplication, false)
        {
        }
    }
}
