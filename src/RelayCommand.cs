using System;
using System.Windows.Input;

namespace NeoBootstrapperApp
{
    /// <summary>
    /// ICommand over delegates. Without a predicate the command can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Predicate<object> m_CanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        /// <summary>
        /// WPF asks CanExecute again whenever the CommandManager suggests a requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
