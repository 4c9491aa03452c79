using ZalvaTro.UtilWpf.ViewModels;
using Infragistics.Undo;
using static Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ContentManager.UI.ViewModels;

/// <summary>
/// Base class for view models the required undo capability.
/// </summary>
public abstract class ViewModelUndoBase : MvvmViewModelBase
{
    /// <summary>
    /// Picks the AddPropertyChange overload whose second parameter is a string property name; First
    /// throws at type load if no overload matches.
    /// </summary>
    private static readonly MethodInfo AddPropertyChange = typeof(UndoManager)
        .GetMethods()
        .First(m => m.Name.Equals(nameof(UndoManager.AddPropertyChange)) &&
                    m.GetParameters()[1].ParameterType == typeof(string));

    /// <summary>
    /// Names of properties to ignore when automatically adding undo actions.
    /// </summary>
    internal HashSet<string> IgnoreProperties { get; } =
        new(StringComparer.Ordinal);

    /// <summary>
    /// The runtime type is captured so undo entries are recorded against the concrete view model
    /// type.
    /// </summary>
    private readonly Type _derivedType;

    protected ViewModelUndoBase(UndoManager undoManager)
    {
        _derivedType = GetType();

        UndoManager = undoManager ??
                      throw new ArgumentNullException(nameof(undoManager));

        // Build list of properties to ignore.
        PopulateIgnoreProperties();
    }

    /// <summary>
    /// Initializes this instance. This method should be called after the
    /// view model has been initialized and about to be displayed to the user.
    /// </summary>
    public virtual void Init()
    {
    }

    protected UndoManager UndoManager { get; }

    /// <summary>
    /// Gets a value indicating whether undo operation is being performed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the undo manager is performing an undo or a redo;
    ///   otherwise, <c>false</c>.
    /// </value>
    protected bool IsPerformingUndo =>
        UndoManager.IsPerformingUndo || UndoManager.IsPerformingRedo;

    /// <summary>
    /// Suspend the undo manager, perform tasks, and then resume the
    /// undo manager.
    /// </summary>
    /// <param name="action">The action.</param>
    protected void SuspendResume(Action action)
    {
        // While suspended, transaction start, commit and rollback calls are skipped and no undo
        // history is recorded.
        UndoManager.Suspend();
        try
        {
            action?.Invoke();
        }
        catch (Exception ex)
        {
            // Exceptions from the action are logged and swallowed; the manager is always resumed.
            Logger.Error("Error executing action during suspend/resume.", ex);
        }
        finally
        {
            UndoManager.Resume();
        }
    }

    /// <summary>
    /// Execute the specified actions as a single transaction.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <remarks>Start the transaction before invoking the optional action.
    /// Commit the transaction after successful invocation of the action.
    /// Roll the transaction back if the action threw an exception. Log the
    /// exception.
    /// </remarks>
    public void ExecuteUndoTransaction(Action action, string description, string detailedDescription = null)
    {
        // When the manager is suspended or no open transaction exists, commit and rollback do
        // nothing, so the action runs without undo grouping.
        StartUndoTransaction(description, detailedDescription);

        try
        {
            action?.Invoke();

            CommitUndoTransaction();
        }
        catch (Exception ex)
        {
            // A failing action is logged and not rethrown; changes made before the failure are
            // rolled back from the transaction.
            Logger.Error("Error executing action during transaction.", ex);

            RollbackUndoTransaction();
        }
    }

    /// <summary>
    /// Start the undo transaction if the undo manager is not suspended.
    /// </summary>
    /// <param name="description">The description.</param>
    protected void StartUndoTransaction(string description, string detailedDescription = null)
    {
        if (UndoManager.IsSuspended)
        {
            return;
        }

        // No new transaction is started while the current one is closed.
        if (UndoManager.CurrentTransaction?.IsClosed == true)
        {
            return;
        }

        UndoManager.StartTransaction(description, detailedDescription ?? description);
    }

    /// <summary>
    /// If the undo manager has a current transaction, commit the transaction.
    /// </summary>
    protected void CommitUndoTransaction()
    {
        if (UndoManager.IsSuspended)
        {
            return;
        }

        // Commits only when there is a current transaction that is still open; null or closed is
        // skipped.
        if (UndoManager.CurrentTransaction?.IsClosed != false)
        {
            return;
        }

        UndoManager.CurrentTransaction.Commit();
    }

    private void RollbackUndoTransaction()
    {
        if (UndoManager.IsSuspended)
        {
            return;
        }

        if (UndoManager.CurrentTransaction?.IsClosed != false)
        {
            return;
        }

        UndoManager.CurrentTransaction.Rollback();
    }

    /// <summary>
    /// Records the old and new values as an undo step before raising the notification, unless the
    /// property is ignored or the name is null.
    /// </summary>
    public virtual void OnPropertyChanged<T>
    (
        [CallerMemberName] string propertyName = null,
        T                         oldValue     = default,
        T                         newValue     = default
    )
    {
        if (propertyName != null && !IgnoreProperties.Contains(propertyName))
        {
            AddPropertyChange.MakeGenericMethod(_derivedType, typeof(T)).Invoke(
                UndoManager, [this, propertyName, oldValue, newValue, null, null, null]);
        }

        base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Equal values return false with no notification and no undo entry; for example setting 5 over
    /// 5 does nothing.
    /// </summary>
    protected bool Set<T>(ref T field, T newValue = default, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, newValue))
        {
            return false;
        }

        T oldValue = field;
        field = newValue;

        OnPropertyChanged(propertyName, oldValue, field);

        return true;
    }

    /// <summary>
    /// Runs from the base constructor, so GetType gives the derived type and its attributed
    /// properties are included.
    /// </summary>
    private void PopulateIgnoreProperties()
    {
        // Find properties with the ignore attribute.
        IEnumerable<PropertyInfo> properties = GetType().GetProperties(
            // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
            BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);

        foreach (PropertyInfo property in properties)
            if (property.GetCustomAttribute<UndoIgnorePropertyAttribute>() != null)
            {
                IgnoreProperties.Add(property.Name);
            }
    }
}
