using System;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    /// <summary>
    /// Represents the base class for all comoboboxes.
    /// </summary>
    public abstract class ComboboxViewModel<T> : BasePropertyViewModel
    {
        /// <summary>
        /// Overridden - Called to create the supporting property aggregator object,
        /// if any.
        /// </summary>
        /// <returns> null </returns>
        protected override IPropertyAggregator CreateNewAggregator()
        {
            return null;
        }

        /// <summary>
        /// Nothing in the class itself writes this field; subclasses are expected to keep it
        /// current from UpdateFields.
        /// </summary>
        protected bool _isChecked = false;

        /// <summary>
        /// Represents the enabled checkbox.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (value)
                {
                    // Checking writes the default first and then reloads, so the view shows
                    // whatever the source accepted.
                    PropertyObject = DefaultValue;
                    PushToSource();
                    UpdateFromSource();
                }
                else
                {
                    // Unchecking refreshes the controls before pushing, the reverse of the checked
                    // branch.
                    PropertyObject = NoneValue;
                    UpdateFields();
                    PushToSource();
                }
            }
        }

        /// <summary>
        /// Represents the options available to the view.
        /// </summary>
        public ItemWrapper[] CustomOptions { get; protected set; }

        protected ItemWrapper _selectedOption = null;

        /// <summary>
        /// Represents the return value of the combobox.
        /// </summary>
        public virtual ItemWrapper Option
        {
            get
            {
                return _selectedOption;
            }
            set
            {
                base.SetProperty(ref _selectedOption, value, nameof(Option));
                // A null option throws here after the field has been set; bindings must supply a
                // real item.
                PropertyObject = value.Value;
                PushToSource();
            }
        }

        protected ItemWrapper FirstSelectableOption
        {
            get
            {
                // Returns null when no option is selectable; Find passes that null on to its
                // callers.
                return Array.Find(CustomOptions, o => o.IsSelectable);
            }
        }

        private string _label;

        /// <summary>
        /// Represents the label for the field.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                base.SetProperty(ref _label, value, nameof(Label));
            }
        }

        protected virtual T NoneValue => default(T);

        protected virtual T DefaultValue => default(T);

        protected override void UpdateView()
        {
            var spec = PropertySpec?.PropertySpecByName(PropertyName);
            Label = spec?.Description;
            if (string.IsNullOrEmpty(Label))
            {
                Label = "        ";
            }
            UpdateFields();
            base.UpdateView();
        }

        protected virtual void UpdateFields()
        {
            // notify UI to refresh the selected option
            OnPropertyChanged(nameof(Option));
        }

        /// <summary>
        /// Falls back to the first selectable option when the value is missing or its option is
        /// disabled.
        /// </summary>
        protected ItemWrapper Find(T value)
        {
            foreach (var item in CustomOptions)
            {
                if (item.Value.Equals(value)
                    && item.IsSelectable)
                {
                    return item;
                }
            }
            return FirstSelectableOption;
        }

        protected ComboboxViewModel()
        {
            // Runs in the base constructor, before the derived constructor body, so CreateOptions
            // must not rely on fields that body sets.
            CreateOptions();
        }

        protected abstract void CreateOptions();

        /// <summary>
        /// Represents a key-value pair with a flag for 
        /// selecting inside a control.
        /// </summary>
        public class ItemWrapper : MvvmViewModelBase
        {
            /// <summary>
            /// Represents the actual value.
            /// </summary>
            public T Value { get; set; }

            private bool _isSelectable = true;

            /// <summary>
            /// Represents the display name.
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// Represents whether the control can be selected.
            /// </summary>
            public bool IsSelectable
            {
                get
                {
                    return _isSelectable;
                }
                set
                {
                    base.SetProperty(ref _isSelectable, value, nameof(IsSelectable));
                }
            }
        }
    }
}
