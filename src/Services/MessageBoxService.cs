/*
 * Implements IMessageBoxService by passing every argument straight to the WPF MessageBox and
 * returning the user's choice.
 */
using System.Windows;

namespace NeoBootstrapperApp.Services
{
    internal class MessageBoxService : IMessageBoxService
    {
        public MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return System.Windows.MessageBox.Show(message, title, button, image);
        }
    }
}
