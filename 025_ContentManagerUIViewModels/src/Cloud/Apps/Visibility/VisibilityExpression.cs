/*
 * Base for visibility expressions of each parameter type. It holds the parsed items in a
 * collection tied to the undo manager, exposes the union of their targets and drives validation.
 * Validate clears the items, asks NeedParseJson whether the text should be parsed (by default when
 * it is not blank), and calls the subclass ValidateLocal only while the value has no errors.
 * OutputVisibilityItems is empty unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Collections;
using Infragistics.Undo;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Visibility
{
    public abstract class VisibilityExpression : ViewModelUndoBase
    {
        private readonly ObservableCollectionExtendedWithUndo<IVisibilityItem> _visibilityItems;
        protected abstract void ValidateLocal(ParameterValueViewModel value);

        protected VisibilityExpression(UndoManager undoManager) : base(undoManager)
        {
            _visibilityItems = new ObservableCollectionExtendedWithUndo<IVisibilityItem>(undoManager);
        }
        
        /// <summary>
        /// True once any item exists, even if no item has targets.
        /// </summary>
        public bool HasTargets => VisibilityItems.Any();

        public IEnumerable<string> Targets
        {
            get
            {
                // The set removes duplicates: targets ["a","b"] and ["b"] give a and b once each.
                var allTargets = new HashSet<string>();

                // Items whose Targets array is null contribute no targets.
                foreach (var item in VisibilityItems.Where(i => i.Targets != null))
                    foreach (var target in item.Targets)
                        allTargets.Add(target);

                return allTargets;
            }
        }

        protected IEnumerable<IVisibilityItem> VisibilityItems => _visibilityItems;
        public virtual IEnumerable<IVisibilityItem> OutputVisibilityItems => new List<IVisibilityItem>();

        public void Validate(ParameterValueViewModel value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Clearing first means that a skipped or failed parse leaves no items from an earlier
            // text.
            _visibilityItems.Clear();
            
            // IsValid is read after NeedParseJson, so a message added there, or earlier for the
            // same value, stops ValidateLocal from running.
            if (NeedParseJson(value) && value.IsValid)
                ValidateLocal(value);
        }

        protected virtual bool NeedParseJson(ParameterValueViewModel value) => !string.IsNullOrWhiteSpace(value.Value);
        protected void AddVisibilityItems(IEnumerable<IVisibilityItem> itemsToAdd) => _visibilityItems.AddRange(itemsToAdd);
    }
}
