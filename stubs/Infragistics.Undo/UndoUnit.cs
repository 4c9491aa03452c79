// Stand-in for Infragistics.Undo.UndoUnit and its kinds (no registry serves the Infragistics undo library):
// one recorded change that knows how to change itself back.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Infragistics.Undo
{
    public abstract class UndoUnit
    {
        /// <summary>Text for the undo or redo history; the detailed form names what changed.</summary>
        public abstract string GetDescription(UndoHistoryItemType itemType, bool detailed);

        /// <summary>Changes the recorded change back.</summary>
        internal abstract void Execute();

        public override string ToString() => GetDescription(UndoHistoryItemType.Undo, false);
    }

    public enum UndoHistoryItemType
    {
        Undo,
        Redo
    }

    public class UndoHistoryItem
    {
        internal UndoHistoryItem(UndoUnit unit, UndoHistoryItemType itemType)
        {
            Unit = unit;
            ItemType = itemType;
        }

        public UndoUnit Unit { get; }

        public UndoHistoryItemType ItemType { get; }
    }

    public class UndoTransaction : UndoUnit
    {
        private readonly UndoManager _manager;
        private readonly List<UndoUnit> _units = new List<UndoUnit>();
        private readonly string _description;
        private readonly string _detailedDescription;

        internal UndoTransaction(UndoManager manager, UndoTransaction parent, string description,
            string detailedDescription)
        {
            _manager = manager;
            Parent = parent;
            _description = description;
            _detailedDescription = detailedDescription ?? description;
        }

        internal UndoTransaction Parent { get; }

        public bool IsClosed { get; private set; }

        public IEnumerable<UndoUnit> Units => _units;

        public void Commit() => Close(true);

        /// <summary>Changes back everything recorded in the transaction and drops it.</summary>
        public void Rollback() => Close(false);

        internal void AddUnit(UndoUnit unit)
        {
            if (IsClosed)
                throw new InvalidOperationException("The transaction is closed.");

            _units.Add(unit);
        }

        public override string GetDescription(UndoHistoryItemType itemType, bool detailed) =>
            detailed ? _detailedDescription : _description;

        internal override void Execute()
        {
            for (int i = _units.Count - 1; i >= 0; i--)
                _units[i].Execute();
        }

        private void Close(bool commit)
        {
            if (IsClosed)
                throw new InvalidOperationException("The transaction is closed.");

            _manager.Close(this, commit);
            IsClosed = true;
        }
    }

    internal class PropertyChangeUndoUnit<TProperty> : UndoUnit
    {
        private readonly string _description;
        private readonly string _detailedDescription;

        public PropertyChangeUndoUnit(object owner, string propertyName, TProperty oldValue, TProperty newValue,
            string description, string detailedDescription)
        {
            Owner = owner;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
            _description = description;
            _detailedDescription = detailedDescription;
        }

        public object Owner { get; }

        public string PropertyName { get; }

        public TProperty OldValue { get; }

        public TProperty NewValue { get; set; }

        public override string GetDescription(UndoHistoryItemType itemType, bool detailed)
        {
            if (detailed)
                return _detailedDescription ??
                       $"{PropertyName}: '{(itemType == UndoHistoryItemType.Undo ? NewValue : OldValue)}' -> " +
                       $"'{(itemType == UndoHistoryItemType.Undo ? OldValue : NewValue)}'";

            return _description ?? $"Change {PropertyName}";
        }

        internal override void Execute()
        {
            PropertyInfo property = Owner.GetType().GetProperty(PropertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null || !property.CanWrite)
                throw new InvalidOperationException($"{Owner.GetType().Name}.{PropertyName} cannot be set.");

            property.SetValue(Owner, OldValue);
        }
    }

    internal class DelegateUndoUnit : UndoUnit
    {
        private readonly Action _execute;
        private readonly string _description;

        public DelegateUndoUnit(string description, Action execute)
        {
            _description = description;
            _execute = execute;
        }

        public override string GetDescription(UndoHistoryItemType itemType, bool detailed) => _description;

        internal override void Execute() => _execute();
    }
}
