/*
 * Backs a wizard page that checks whether the .NET 3.5 feature is enabled by loading DISM feature
 * information and parsing it. The async method hands back a task wrapping the synchronous check.
 * When that task runs, it appends a status line to WizardInfo and waits for the loaded output. It
 * then appends the parser's key-value table and returns the parsed state. WizardInfo grows line by
 * line and raises a change notification on each update.
 */
namespace NeoBootstrapperApp.Wizard
{
    using System.Text;
    using System.Threading.Tasks;

    using NeoBootstrapperApp.Deployment;
    using NeoBootstrapperApp.Localization;

    public class WizardCheckFx35EnabledViewModel : WizardViewModel
    {
        private string m_WizardInfo;

        #region Public Methods

        public Task<bool> CheckNetFx35EnabledAsync()
        {
            // The task is created but not started, so the caller must start it before awaiting it,
            // or it never completes.
            return new Task<bool>(this.CheckNetFx35Enabled);
        }

        private bool CheckNetFx35Enabled()
        {
            this.AppendWizardInfo(ApplicationTexts.CheckNetFx35InfoMessage);

            var processRuntime = new DismProcessRuntime();
            var dismFeatureInfoParser = new DismFeatureInfoParser();

            // Run the Dism /get-featureinfo /featurename=NetFx3 command asynchronously, then parse the Standard Output to determine if .Net 3.5 feature was enabled
            Task<string> featureInfoTask = processRuntime.LoadNetFx35FeatureInfoAsync();
            Task<bool> parseTask = featureInfoTask.ContinueWith(loadTask =>
                {
                    dismFeatureInfoParser.Parse(loadTask.Result);
                    this.WizardInfo = new StringBuilder(this.WizardInfo).AppendLine(dismFeatureInfoParser.GetKeyValueTable()).ToString();
                    return dismFeatureInfoParser.GetState();
                });
            // Blocks until parsing finishes; if loading or parsing throws, Wait rethrows the error
            // wrapped in an AggregateException.
            parseTask.Wait();

            return parseTask.Result;
        }

        #endregion

        #region Properties

        private void AppendWizardInfo(string text)
        {
            this.WizardInfo = new StringBuilder(this.WizardInfo).AppendLine(text).ToString();
        }

        public string WizardInfo
        {
            get
            {
                return this.m_WizardInfo;
            }

            set
            {
                this.m_WizardInfo = value;
                this.OnPropertyChanged("WizardInfo");
            }
        }

        #endregion
    }
}
