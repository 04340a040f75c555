/*
 * Relays ICommand calls to delegates given at construction. Execute passes the parameter straight
 * through, and with no predicate CanExecute returns true. The Action constructor wraps the action
 * so that it ignores the parameter.
 */
using System;
using System.Windows.Input;

namespace DALTETEC.GARSALIX.Infrastructure.MVVM
{
    /// <summary>
    /// A command that relays to the actions it is given.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public Command(Action execute)
            : this(parameter => execute())
        {
        }

        public Command(Action<object> execute)
            : this(execute, null)
        {
        }

        public Command(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Hooks into CommandManager.RequerySuggested, so WPF re-evaluates CanExecute after its
            // own input events without the command raising anything.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
