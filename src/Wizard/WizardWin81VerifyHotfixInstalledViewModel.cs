/*
 * Checks whether a hotfix is installed through WmicProcessRuntime and reports the outcome in
 * WizardInfo. The text starts as a localized startup message. On success an installed-OK line is
 * appended, and on failure the text is replaced with a not-OK message.
 */
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using NeoBootstrapperApp.Deployment;
using NeoBootstrapperApp.Localization;

namespace NeoBootstrapperApp.Wizard
{
    public class WizardWin81VerifyHotfixInstalledViewModel : WizardViewModel
    {
        private string m_WizardInfo;

        public WizardWin81VerifyHotfixInstalledViewModel()
        {
            //see http://support.microsoft.com/kb/2973337
            WizardInfo = ApplicationTexts.Win81HotfixStartupMessage;
        }

        public Task<bool> VerifyHotfixIsInstalledAsync(string hotfixId)
        {
            // The task is created but not started, so the caller must Start it or awaiting it
            // never completes.
            return new Task<bool>(() => VerifyHotfixInstalled(hotfixId));
        }

        private bool VerifyHotfixInstalled(string hotfixId)
        {
            bool result = false;

            //see http://support.microsoft.com/kb/2872666 
            //http://en.wikipedia.org/wiki/List_of_Microsoft_Windows_versions

            var processRuntime = new WmicProcessRuntime();
            var querySearchHotfixTask = processRuntime.QueryHotfixIdInstalledAsync(hotfixId);

            // The continuation writes both WizardInfo and the captured result, so result is only
            // valid after it finishes.
            var taskNotifyUI = querySearchHotfixTask.ContinueWith(isHotfixInstalledResult =>
                {
                    if (isHotfixInstalledResult.Result)
                    {
                        WizardInfo = new StringBuilder(WizardInfo).AppendLine().AppendLine(ApplicationTexts.Win81HotfixInstalledOK).ToString();

                        result = true;
                    }
                    else
                    {
                        WizardInfo = ApplicationTexts.Win81HotfixInstalledNotOK;
                    }
                });

            // Blocks this thread until the wmic query and its continuation are done; an exception
            // from the query is rethrown here wrapped in an AggregateException.
            taskNotifyUI.Wait();
            return result;
        }

        public string WizardInfo
        {
            get
            {
                return m_WizardInfo;
            }
            set
            {
                m_WizardInfo = value;
                OnPropertyChanged("WizardInfo");
            }
        }
    }
}
