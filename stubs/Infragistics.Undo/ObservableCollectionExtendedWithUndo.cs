// Stand-in for Infragistics.Undo.ObservableCollectionExtendedWithUndo<T> (no registry serves the Infragistics
// undo library): a collection whose inserts, removals, replacements, moves and clears are recorded with its
// undo manager, so undo changes the collection back.
using System.Collections.Generic;
using System.Linq;
using Infragistics.Collections;

namespace Infragistics.Undo
{
    public class ObservableCollectionExtendedWithUndo<T> : ObservableCollectionExtended<T>
    {
        public ObservableCollectionExtendedWithUndo(UndoManager undoManager)
        {
            UndoManager = undoManager;
        }

        public UndoManager UndoManager { get; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Record("Add item", () => RemoveAt(index));
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Record("Remove item", () => Insert(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            Record("Replace item", () => this[index] = old);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);
            Record("Move item", () => Move(newIndex, oldIndex));
        }

        protected override void ClearItems()
        {
            List<T> items = this.ToList();
            base.ClearItems();
            if (items.Count > 0)
                Record("Clear items", () => AddRange(items));
        }

        private void Record(string description, System.Action undo)
        {
            UndoManager?.AddUnit(new DelegateUndoUnit(description, undo));
        }
    }
}
