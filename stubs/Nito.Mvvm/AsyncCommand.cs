// Stand-in for Nito.Mvvm's AsyncCommand, IAsyncCommand, ICanExecuteChanged and WeakCanExecuteChanged (no registry
// here serves Nito.Mvvm.Async): an ICommand that runs an asynchronous delegate and cannot be executed again while
// it is running.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Nito.Mvvm
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }

    /// <summary>Raises CanExecuteChanged on behalf of a command.</summary>
    public interface ICanExecuteChanged
    {
        event EventHandler CanExecuteChanged;

        void OnCanExecuteChanged();
    }

    public sealed class WeakCanExecuteChanged : ICanExecuteChanged
    {
        private readonly object _sender;
        private readonly WeakEventList _handlers = new WeakEventList();

        public WeakCanExecuteChanged(object sender)
        {
            _sender = sender;
        }

        public event EventHandler CanExecuteChanged
        {
            add => _handlers.Add(value);
            remove => _handlers.Remove(value);
        }

        public void OnCanExecuteChanged() => _handlers.Invoke(_sender, EventArgs.Empty);

        /// <summary>Handlers held through weak references, so a bound view does not stay alive through the command.</summary>
        private sealed class WeakEventList
        {
            private readonly System.Collections.Generic.List<(WeakReference Target, System.Reflection.MethodInfo Method)> _items =
                new System.Collections.Generic.List<(WeakReference, System.Reflection.MethodInfo)>();

            public void Add(EventHandler handler)
            {
                if (handler != null)
                    _items.Add((handler.Target == null ? null : new WeakReference(handler.Target), handler.Method));
            }

            public void Remove(EventHandler handler)
            {
                if (handler == null)
                    return;

                int index = _items.FindIndex(i => i.Method == handler.Method &&
                                                  (i.Target == null ? handler.Target == null : i.Target.Target == handler.Target));
                if (index >= 0)
                    _items.RemoveAt(index);
            }

            public void Invoke(object sender, EventArgs e)
            {
                _items.RemoveAll(i => i.Target != null && !i.Target.IsAlive);
                foreach (var (target, method) in _items.ToArray())
                {
                    object instance = target?.Target;
                    if (target == null || instance != null)
                        method.Invoke(instance, new[] { sender, e });
                }
            }
        }
    }

    public class AsyncCommand : IAsyncCommand, INotifyPropertyChanged
    {
        private readonly Func<object, Task> _executeAsync;
        private readonly ICanExecuteChanged _canExecuteChanged;
        private Task _execution;

        public AsyncCommand(Func<Task> executeAsync)
            : this(_ => executeAsync(), sender => new WeakCanExecuteChanged(sender))
        {
        }

        public AsyncCommand(Func<object, Task> executeAsync)
            : this(executeAsync, sender => new WeakCanExecuteChanged(sender))
        {
        }

        public AsyncCommand(Func<Task> executeAsync, Func<object, ICanExecuteChanged> canExecuteChangedFactory)
            : this(_ => executeAsync(), canExecuteChangedFactory)
        {
        }

        public AsyncCommand(Func<object, Task> executeAsync, Func<object, ICanExecuteChanged> canExecuteChangedFactory)
        {
            _executeAsync = executeAsync ?? throw new ArgumentNullException(nameof(executeAsync));
            _canExecuteChanged = canExecuteChangedFactory(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler CanExecuteChanged
        {
            add => _canExecuteChanged.CanExecuteChanged += value;
            remove => _canExecuteChanged.CanExecuteChanged -= value;
        }

        /// <summary>The running or last execution; null before the first.</summary>
        public Task Execution => _execution;

        public bool IsExecuting => _execution != null && !_execution.IsCompleted;

        /// <summary>The command can run whenever it is not already running.</summary>
        public bool CanExecute(object parameter) => !IsExecuting;

        public async Task ExecuteAsync(object parameter)
        {
            Task execution = _executeAsync(parameter);
            _execution = execution;
            OnPropertyChanged(nameof(Execution));
            OnPropertyChanged(nameof(IsExecuting));
            RaiseCanExecuteChanged();
            try
            {
                await execution;
            }
            finally
            {
                OnPropertyChanged(nameof(IsExecuting));
                RaiseCanExecuteChanged();
            }
        }

        async void ICommand.Execute(object parameter) => await ExecuteAsync(parameter);

        public void RaiseCanExecuteChanged() => _canExecuteChanged.OnCanExecuteChanged();

        private void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
