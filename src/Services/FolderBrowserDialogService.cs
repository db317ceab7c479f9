/*
 * Shows a Windows Forms folder picker and copies the chosen path into the caller's
 * FolderBrowserHelper only when the user confirms with OK.
 */
using System;
using System.Windows.Forms;

namespace NeoBootstrapperApp.Services
{
    public class FolderBrowserDialogService : IFolderBrowserDialogService
    {
        private readonly Lazy<FolderBrowserDialog> m_LazyDialog;

        public FolderBrowserDialogService()
        {
            // One dialog is created on first show and then reused, so it keeps the last selected
            // path.
            m_LazyDialog = new Lazy<FolderBrowserDialog>(() => new FolderBrowserDialog());
        }

        public DialogResult ShowDialog(FolderBrowserHelper folderBrowserHelper)
        {
            DialogResult result = m_LazyDialog.Value.ShowDialog();

            if (result == DialogResult.OK && folderBrowserHelper != null)
                folderBrowserHelper.SelectedPath = m_LazyDialog.Value.SelectedPath;

            return result;
        }
    }
}
