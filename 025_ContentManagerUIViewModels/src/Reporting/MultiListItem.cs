/*
 * Represents one selectable option of a list report parameter. It pairs the value sent to the
 * report with the text shown to the user, and raises change notification when its selection flag
 * flips. Two items are equal when both Value and DisplayValue match, whatever their selection
 * state.
 */
using System.Runtime.CompilerServices;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class MultiListItem : MvvmViewModelBase
    {
        /// <summary>
        /// Multi-select handlers compare PropertyChangedEventArgs.PropertyName against this, so it
        /// must stay identical to the property's name.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";

        private bool _isSelected;

        public string Value { get; set; }

        public string DisplayValue { get; set; }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value, IsSelectedPropertyName);
            }
        }

        public override bool Equals(object obj)
        {
            MultiListItem mli = obj as MultiListItem;
            if (mli == null)
                return false;

            if (object.ReferenceEquals(this, obj))
                return true;

            // IsSelected is left out of equality so that toggling the selection does not change
            // whether two items count as the same option.
            return this.Value == mli.Value && this.DisplayValue == mli.DisplayValue;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(this.Value, this.DisplayValue);
        }
    }
}
