/*
 * Receives the folder path picked in FolderBrowserDialogService and is left untouched on cancel.
 */
namespace NeoBootstrapperApp.Services
{
    public class FolderBrowserHelper
    {
        public string SelectedPath { get; set; }
    }
}
