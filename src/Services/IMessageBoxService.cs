/*
 * Contract for showing a WPF message box, so callers can swap in another implementation.
 */
using System.Windows;

namespace NeoBootstrapperApp.Services
{
    public interface IMessageBoxService
    {
        MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image);
    }
}
