// Stand-in for Infragistics.Undo.UndoManager (no registry serves the Infragistics undo library): the members the
// view models call, written from those callers. It records property and collection changes as undo units, groups
// them in transactions, and undoes/redoes them; changes made while undoing are recorded as the redo step.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Infragistics.Undo
{
    public class UndoManager : INotifyPropertyChanged
    {
        private readonly List<UndoUnit> _undoStack = new List<UndoUnit>();
        private readonly List<UndoUnit> _redoStack = new List<UndoUnit>();
        private int _suspendCount;
        private bool _isPerformingUndo;
        private bool _isPerformingRedo;
        private bool _isRollingBack;
        private UndoTransaction _currentTransaction;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Consecutive changes of one property of one owner merge into one undo step when true.</summary>
        public bool AllowMerging { get; set; } = true;

        public bool CanUndo => _undoStack.Count > 0;

        public bool CanRedo => _redoStack.Count > 0;

        public bool IsSuspended => _suspendCount > 0;

        public bool IsPerformingUndo => _isPerformingUndo;

        public bool IsPerformingRedo => _isPerformingRedo;

        /// <summary>The innermost open transaction, or null.</summary>
        public UndoTransaction CurrentTransaction => _currentTransaction;

        /// <summary>Undo steps, most recent first.</summary>
        public IEnumerable<UndoHistoryItem> UndoHistory =>
            Enumerable.Reverse(_undoStack).Select(u => new UndoHistoryItem(u, UndoHistoryItemType.Undo)).ToList();

        /// <summary>Redo steps, most recent first.</summary>
        public IEnumerable<UndoHistoryItem> RedoHistory =>
            Enumerable.Reverse(_redoStack).Select(u => new UndoHistoryItem(u, UndoHistoryItemType.Redo)).ToList();

        public void Suspend()
        {
            _suspendCount++;
            if (_suspendCount == 1)
                OnPropertyChanged(nameof(IsSuspended));
        }

        public void Resume()
        {
            if (_suspendCount == 0)
                throw new InvalidOperationException("The undo manager is not suspended.");

            _suspendCount--;
            if (_suspendCount == 0)
                OnPropertyChanged(nameof(IsSuspended));
        }

        public UndoTransaction StartTransaction(string description, string detailedDescription)
        {
            var transaction = new UndoTransaction(this, _currentTransaction, description, detailedDescription);
            _currentTransaction = transaction;
            OnPropertyChanged(nameof(CurrentTransaction));
            return transaction;
        }

        /// <summary>
        /// Records that <paramref name="propertyName"/> of <paramref name="owner"/> changed from
        /// <paramref name="oldValue"/> to <paramref name="newValue"/>; undoing it sets the old value back.
        /// </summary>
        public UndoUnit AddPropertyChange<TOwner, TProperty>(TOwner owner, string propertyName, TProperty oldValue,
            TProperty newValue, string description = null, string detailedDescription = null, object target = null)
            where TOwner : class
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));

            if (AllowMerging && !_isPerformingUndo && !_isPerformingRedo && _currentTransaction == null &&
                _undoStack.LastOrDefault() is PropertyChangeUndoUnit<TProperty> last &&
                ReferenceEquals(last.Owner, owner) && last.PropertyName == propertyName)
            {
                last.NewValue = newValue;
                ClearRedo();
                return last;
            }

            var unit = new PropertyChangeUndoUnit<TProperty>(owner, propertyName, oldValue, newValue, description,
                detailedDescription);
            return AddUnit(unit) ? unit : null;
        }

        public void Undo() => Undo(1);

        public void Undo(int count)
        {
            for (int i = 0; i < count && CanUndo; i++)
                Perform(_undoStack, _redoStack, undo: true);
        }

        public void Redo() => Redo(1);

        public void Redo(int count)
        {
            for (int i = 0; i < count && CanRedo; i++)
                Perform(_redoStack, _undoStack, undo: false);
        }

        /// <summary>Adds a unit to the open transaction or the history; false when nothing is recorded.</summary>
        internal bool AddUnit(UndoUnit unit)
        {
            if (IsSuspended || _isRollingBack)
                return false;

            if (_currentTransaction != null)
            {
                _currentTransaction.AddUnit(unit);
                return true;
            }

            if (_isPerformingUndo)
                throw new InvalidOperationException("Changes made while undoing must be recorded in a transaction.");

            bool couldUndo = CanUndo;
            _undoStack.Add(unit);
            if (!_isPerformingRedo)
                ClearRedo();
            if (!couldUndo)
                OnPropertyChanged(nameof(CanUndo));
            return true;
        }

        internal void Close(UndoTransaction transaction, bool commit)
        {
            if (transaction != _currentTransaction)
                throw new InvalidOperationException("Only the innermost open transaction can be closed.");

            if (!commit)
            {
                _isRollingBack = true;
                try
                {
                    transaction.Execute();
                }
                finally
                {
                    _isRollingBack = false;
                }
            }

            _currentTransaction = transaction.Parent;
            OnPropertyChanged(nameof(CurrentTransaction));

            if (commit && transaction.Units.Any())
                AddUnit(transaction);
        }

        private void Perform(List<UndoUnit> from, List<UndoUnit> to, bool undo)
        {
            UndoUnit unit = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);

            // What the unit changes back is recorded in a transaction of its own: the opposite step.
            var reverse = new UndoTransaction(this, null, unit.GetDescription(UndoHistoryItemType.Undo, false),
                unit.GetDescription(UndoHistoryItemType.Undo, true));
            UndoTransaction outer = _currentTransaction;
            _currentTransaction = reverse;
            SetPerforming(undo, true);
            try
            {
                unit.Execute();
            }
            finally
            {
                _currentTransaction = outer;
                SetPerforming(undo, false);
            }

            if (reverse.Units.Any())
                to.Add(reverse.Units.Count() == 1 ? reverse.Units.Single() : reverse);

            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
        }

        private void SetPerforming(bool undo, bool value)
        {
            if (undo)
            {
                _isPerformingUndo = value;
                OnPropertyChanged(nameof(IsPerformingUndo));
            }
            else
            {
                _isPerformingRedo = value;
                OnPropertyChanged(nameof(IsPerformingRedo));
            }
        }

        private void ClearRedo()
        {
            if (_redoStack.Count == 0)
                return;

            _redoStack.Clear();
            OnPropertyChanged(nameof(CanRedo));
        }

        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
