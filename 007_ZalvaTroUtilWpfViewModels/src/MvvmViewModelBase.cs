using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace ZalvaTro.UtilWpf.ViewModels;

/// <summary>
/// Uses the shared strong-reference messenger, so a registered recipient stays reachable until it
/// is unregistered.
/// </summary>
public class MvvmViewModelBase : ObservableRecipient
{
    /// <summary>
    /// The ID used to identify messages. It's also passed during registration to the messenger.
    /// </summary>
    public Guid MessengerId { get; } = Guid.NewGuid();

    /// <summary>
    /// CTor.
    /// </summary>
    public MvvmViewModelBase() : base(StrongReferenceMessenger.Default)
    {
    }

    /// <summary>
    /// Hook for derived view models; it does nothing here.
    /// </summary>
    public virtual void Cleanup()
    {
    }

    /// <summary>
    /// Checks if a property already matches a desired value.
    /// Sets it and notifies associated relay command(s) if not.
    /// </summary>
    /// <typeparam name="T">The type of the property that changed.</typeparam>
    /// <param name="valueToSet">Reference to the backing field for the property value.</param>
    /// <param name="newValue">The property's value after the change occurred.</param>
    /// <param name="command">Command that needs to be notified that its <see cref="IRelayCommand.CanExecute(object?)"/> function's return likely changed.</param>
    /// <param name="propertyName">(optional) The name of the property that changed.</param>
    /// <seealso href="https://docs.microsoft.com/en-us/windows/mvvm-toolkit/observablevalidator#example-with-relaycommand"/>
    protected void SetPropertyAndNotifyCanExecuteChanged<T>(ref T valueToSet, T newValue, IRelayCommand command, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null!)
    {
        // Wraps the single command in a list so both overloads share one equality check and
        // notification order.
        SetPropertyAndNotifyCanExecuteChanged(ref valueToSet, newValue, new List<IRelayCommand> { command }, propertyName);
    }

    /// <summary>
    /// Checks if a property already matches a desired value.
    /// Sets it and notifies associated relay command(s) if not.
    /// </summary>
    /// <typeparam name="T">The type of the property that changed.</typeparam>
    /// <param name="valueToSet">Reference to the backing field for the property value.</param>
    /// <param name="newValue">The property's value after the change occurred.</param>
    /// <param name="commands">Commands that need to be notified that their <see cref="IRelayCommand.CanExecute(object?)"/> function's return likely changed.</param>
    /// <param name="propertyName">(optional) The name of the property that changed.</param>
    /// <seealso href="https://docs.microsoft.com/en-us/windows/mvvm-toolkit/observablevalidator#example-with-relaycommand"/>
    protected void SetPropertyAndNotifyCanExecuteChanged<T>(ref T valueToSet, T newValue,
                                                            IEnumerable<IRelayCommand> commands, string propertyName)
    {
        // An equal value returns without raising PropertyChanged or notifying any command. The
        // default comparer uses Equals for reference types.
        if (EqualityComparer<T>.Default.Equals(valueToSet, newValue)) return;

        valueToSet = newValue;

        // The field is already updated, so PropertyChanged handlers and the CanExecute checks
        // triggered below both read the new value.
        OnPropertyChanged(propertyName);

        // An empty sequence only raises PropertyChanged. A null sequence throws here after the
        // field has already changed.
        foreach (IRelayCommand command in commands)
            command.NotifyCanExecuteChanged();
    }
}
