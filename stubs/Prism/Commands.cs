// Stands in for the Prism library (Prism.Commands), written from this project's callers: only the members they use.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>CanExecuteChanged is raised on the thread (context) that created the command.</summary>
    public abstract class DelegateCommandBase
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommandBase, ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();

        public bool CanExecute() => _canExecute();

        /// <summary>Raises CanExecuteChanged whenever the owner of the property named by the expression (() => IsOperating) reports it changed.</summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            owner.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name) RaiseCanExecuteChanged();
            };
            return this;
        }

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase, ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) =>
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

        public void Execute(T parameter) => _execute(parameter);

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute(parameter == null ? default : (T)parameter);
    }
}
