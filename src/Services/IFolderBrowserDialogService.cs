/*
 * Contract for showing a folder picker and returning the dialog result along with the chosen path.
 */
using System.Windows.Forms;

namespace NeoBootstrapperApp.Services
{
    public interface IFolderBrowserDialogService
    {
        DialogResult ShowDialog(FolderBrowserHelper folderBrowserHelper);
    }
}
