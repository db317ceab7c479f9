using System.ComponentModel;
using NeoBootstrapperApp.Services;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for bindings and reaches the registered
    /// services.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public static T GetService<T>() where T : class
        {
            return ServiceContainer.Instance.GetService<T>();
        }
    }
}
