using ContentManager.UI.Shared.ComponentModel;
using Infragistics.Undo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels
{
    /// <summary>
    /// Base class for view models that require dirty view model tracking.
    /// </summary>
    public abstract class DirtyViewModelBase : ViewModelUndoBase
    {
        /// <summary>
        /// Names of properties to ignore when determining whether there is a
        /// modification.
        /// </summary>
        private readonly HashSet<string> _ignoreProperties =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Ignore names are collected before PropertyChanged is subscribed, so the first change
        /// already sees the full ignore set.
        /// </summary>
        protected DirtyViewModelBase(UndoManager undoManager)
            : base(undoManager)
        {
            // Build list of properties to ignore.
            CustomDescriptorMediator.PopulateIgnoreProperties(
                this, _ignoreProperties);

            // Start listening to property change events.
            PropertyChanged += This_PropertyChanged;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this view model has
        /// been modified after being initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if view model has been modified since initialized;
        /// otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsDirty { get; protected set; }

        /// <summary>
        /// Initializes this instance. This clears the <see cref="IsDirty"/> property.
        /// This method should be called after the view model has been
        /// initialized and about to be displayed to the user.
        /// </summary>
        public override void Init()
        {
            // Cleared before the base Init so that setup changes made earlier do not count as user
            // edits.
            IsDirty = false;
            base.Init();
        }

        /// <summary>
        /// Any add, remove, replace or reset in the collection marks this view model dirty; pair
        /// each call with UncheckCollection to release the handler.
        /// </summary>
        protected void CheckCollection(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged += Collection_CollectionChanged;
        }

        protected void UncheckCollection(INotifyCollectionChanged collection)
        {
            collection.CollectionChanged -= Collection_CollectionChanged;
        }

        // Cleanup for all derived classes
        public override void Cleanup()
        {
            // Stop listening for property change events.
            PropertyChanged -= This_PropertyChanged;
            base.Cleanup();
        }

        /// <summary>
        /// Any non-ignored property change sets IsDirty; only Init clears it again, so a value
        /// edited and then restored stays dirty.
        /// </summary>
        private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Do not track property change events for ignored properties.
            if (_ignoreProperties.Contains(e.PropertyName))
            {
                return;
            }

            // A null property name (all properties changed) is not in the ignore set and so also
            // marks the view model dirty.
            IsDirty = true;
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
    }
}
