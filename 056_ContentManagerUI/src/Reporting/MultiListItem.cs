/*
 * Holds one selectable entry of a multi-value list: a stored value, its display text, and a
 * selection flag that raises a change notification. Equality and hashing use only Value and
 * DisplayValue.
 */
using ZalvaTro.Base;
using GalaSoft.MvvmLight;

namespace ContentManager.UI.Reporting
{
    public class MultiListItem : ViewModelBase
    {
        public const string IsSelectedPropertyName = "IsSelected";

        public string Value { get; set; }

        public string DisplayValue { get; set; }

        /// <summary>
        /// Raises the notification only on a real change, so setting the same value twice sends
        /// nothing.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.RaisePropertyChanged(IsSelectedPropertyName);
                }
            }
        }

        /// <summary>
        /// IsSelected is left out, so a selected and an unselected item with the same pair compare
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            MultiListItem other = obj as MultiListItem;

            if (other == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            return this.Value == other.Value &&
                this.DisplayValue == other.DisplayValue;
        }

        /// <summary>
        /// Built from the same two fields as Equals, so equal items get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(
                this.Value,
                this.DisplayValue);
        }

        private bool _isSelected;
    }
}
