/*
 * One row in the audit summary selections: a data-model entity, an Active flag that the reconcile
 * step sets from the parent row's selection, and a Selected flag for the user's choice. ToString
 * shows the entity's Name and falls back to the default type name when no entity is set.
 */
using ContentManager.DataModel;


namespace ContentManager.UI.Advertising
{
    public class AuditSummarySelectionItem
    {
        /// <summary>
        /// Reconcile clears Selected whenever it sets this to false, so an item that is not active
        /// does not stay selected.
        /// </summary>
        private bool _active;
        public bool Active
        {
            get
            {
                return this._active;
            }
            set
            {
                this._active = value;
            }
        }


        private bool _selected;
        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
            }
        }


        /// <summary>
        /// The entity is cast to a concrete data-model type by its users, so it must match the list
        /// the item is placed in.
        /// </summary>
        private ExternallyReferencedLevel _entity;
        public ExternallyReferencedLevel Entity
        {
            get
            {
                return this._entity;
            }
            set
            {
                this._entity = value;
            }
        }

        public override string ToString()
        {
            if (this._entity != null)
            {
                return this._entity.Name;
            }
            return base.ToString();
        }
    }
}
