/*
 * Builds an editor panel for whatever object is assigned to SelectedObject. Each browsable
 * PropertySpec of an IPropertySpecCollection gets an editor view, which is either created from the
 * spec's editor type or reused from an earlier selection. The view is placed in an Expander titled
 * with the spec's category inside CategoryStack. On each new selection the current expanders and
 * views move to waiting lists and are reused later. The expanded state of each category is kept in
 * a SwitchSettings, which ReadSettings replaces and WriteSettings hands back.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.Shared.Settings;
using static Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// Interaction logic for PropertyPanel.xaml
    /// </summary>
    public partial class PropertyPanel : UserControl, IPropertyPanel
    {
        public static readonly int PropertyPanelWidth = 300;
        /// <summary>
        /// Panel width plus the system vertical scroll bar width plus 1, truncated to int. For
        /// example, a 17-pixel scroll bar gives 300 + 18 = 318.
        /// </summary>
        public static readonly int PropertyPanelWidthAndScroll = (
            PropertyPanelWidth + 
            (int)(System.Windows.SystemParameters.VerticalScrollBarWidth + 1)
        );

        /// <summary>
        /// Maps a category header to its expanded flag; it is updated whenever an expander opens or
        /// closes.
        /// </summary>
        private SwitchSettings _expanderSettings = new SwitchSettings();
        /// <summary>
        /// Expanders detached by RemoveAllCategories, waiting to be relabelled by RecycleCategory.
        /// </summary>
        private readonly List<Expander> _waitingCategories = new List<Expander>();
        /// <summary>
        /// Editor views detached from their categories, waiting to be reused by
        /// RecyclePropertyView.
        /// </summary>
        private readonly List<UIElement> _waitingPropertyViews = new List<UIElement>();
        private readonly Thickness _categoryMargin;
        private readonly Thickness _categoryExpanderMargin;
        private readonly Thickness _propertyMargin;
        private readonly Style _expanderStyle;
        private object _selectedObject;

        public object SelectedObject
        {
            get { return _selectedObject; }
            // Every assignment, even of the same object, tears down and rebuilds all categories
            // and editors.
            set 
            { 
                _selectedObject = value;
                ConfigureNewSelected();
            }
        }

        public PropertyPanel()
        {
            InitializeComponent();
            // Each margin lookup falls back to a built-in Thickness when the resource is absent;
            // the style may stay null.
            _expanderStyle = TryFindResource("PropertyCategoryStyle") as Style;
            object margin = TryFindResource("PropertyMargin");
            _propertyMargin = margin != null ? (Thickness)margin : new Thickness(0, 15, 0, 0);
            object expanderMargin = TryFindResource("CategoryExpanderMargin");
            _categoryExpanderMargin = expanderMargin != null ? (Thickness)expanderMargin : new Thickness(0, 15, 0, 0);
            object categoryMargin = TryFindResource("CategoryMargin");
            _categoryMargin = categoryMargin != null ? (Thickness)categoryMargin : new Thickness(15, 20, 15, 5);
            // Cycle mode makes Tab wrap from the last editor back to the first within the panel.
            KeyboardNavigation.SetTabNavigation(CategoryStack, KeyboardNavigationMode.Cycle);
            // ParseError is set through the type, so each new panel replaces the handler set by
            // any earlier one.
            BasePropertyViewModel.ParseError = message =>
            {
                MessageBox.Show(message, "Parse Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            };
        }

        public void ReadSettings(LayoutUserSettings settings)
        {
            // Null settings or null Expanders reset to an empty map, so every category then opens
            // expanded.
            _expanderSettings = settings?.Expanders ?? new SwitchSettings();
        }

        public void WriteSettings(LayoutUserSettings settings)
        {
            // Unlike ReadSettings, a null argument throws here instead of being tolerated.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            settings.Expanders = new SwitchSettings(_expanderSettings);
        }

        /// <summary>
        /// Refreshes bindings to the selected object, if present.
        /// </summary>
        public void Refresh()
        {
            RefreshAllViews();
        }

        private void ConfigureNewSelected()
        {
            // Removing first fills the waiting lists, so the following add can reuse those
            // controls.
            RemoveAllCategories();
            AddPropertiesControls();
        }

        private void RefreshAllViews()
        {
            // Only views whose DataContext is an IPropertyViewModel are refreshed, in category and
            // display order.
            foreach (IPropertyViewModel viewModel in GetViewModels())
            {
                viewModel.UpdateFromSource();
            }
        }

        /// <summary>
        /// Returns the first view model of type T in display order, or null when none matches.
        /// </summary>
        public IPropertyDependentViewModel FindDependentViewModel<T>() where T : class, IPropertyDependentViewModel
        {
            foreach (IPropertyViewModel viewModel in GetViewModels())
            {
                T dependentModel = viewModel as T;
                if (dependentModel != null)
                {
                    return dependentModel;
                }
            }
            return null;
        }

        private void AddPropertiesControls()
        {
            // Any other object, including null, yields one "No properties" category with no
            // editors.
            IPropertySpecCollection propSpecCollection = SelectedObject as IPropertySpecCollection;
            if (propSpecCollection != null)
            {
                foreach (PropertySpec propSpecNew in propSpecCollection.PropertySpecs)
                {
                    if (propSpecNew.IsBrowsable)
                    {
                        // Specs are added in collection order; non-browsable specs get no view at
                        // all.
                        AddPropertyControl(propSpecCollection, propSpecNew);
                    }
                }
            }
            else
            {
                AddProperty("No properties", null);
            }
        }

        private void AddPropertyControl(IPropertySpecCollection propSpecCollection, PropertySpec propSpec)
        {
            // A failure in one property is logged and skipped, so the remaining properties still
            // appear.
            try
            {
                UIElement view = GetPropertySpecView(propSpec);
                // The view is added to its category first; then its view model gets the
                // collection, the property name and the selected object as an IValueDelegator,
                // which is null if it is not one.
                AddProperty(propSpec.CategoryNew, view);
                ((view as FrameworkElement)?.DataContext as IPropertyViewModel)?.SetProperty(propSpecCollection, propSpec.Name, SelectedObject as IValueDelegator);
            }
            catch (Exception exc)
            {
                Logger.Error("Exception adding property (" + propSpec.Name + ").", exc);
            }
        }

        private UIElement GetPropertySpecView(PropertySpec propSpec)
        {
            // A null spec or a null editor type falls back to InvalidPropertyView.
            Type propSpecEditorType = propSpec?.EditorTypeNew ?? typeof(InvalidPropertyView);
            UIElement view = RecyclePropertyView(propSpecEditorType, propSpec?.EditorTypeNewArgs);
            if (view == null)
            {
                // The args must match one constructor of the editor type, for example one int for
                // MaxLengthStringPropertyView; null args selects the parameterless constructor.
                view = (UIElement)Activator.CreateInstance(propSpecEditorType, propSpec?.EditorTypeNewArgs);
            }
            return view;
        }

        private void AddProperty(string propertyCategory, UIElement graphicalView)
        {
            // The category is created even for a null view, which is how "No properties" appears
            // as a header with no content.
            Expander expander = FindOrCreateCategory(propertyCategory);
            if (graphicalView != null)
            {
                StackPanel propertyStackPanel = expander.Content as StackPanel;
                if (propertyStackPanel != null)
                {
                    if (graphicalView is FrameworkElement element)
                    {
                        // The first view in a category gets no top margin; each later one gets
                        // _propertyMargin as spacing.
                        element.Margin = propertyStackPanel.Children.Count > 0 ? _propertyMargin : new Thickness(0);
                    }
                    propertyStackPanel.Children.Add(graphicalView);
                }
            }
        }

        private Expander FindOrCreateCategory(string category)
        {
            // Prefers an expander already showing this category, then a waiting one, and only then
            // a new one.
            return FindCategory(category) ?? RecycleCategory(category) ?? CreateCategory(category);
        }

        private Expander FindCategory(string category)
        {
            foreach (Expander expander in GetExpanders())
            {
                // category must be non-null, since Equals is called on it; the header is compared
                // by value.
                if (category.Equals(expander.Header))
                {
                    return expander;
                }
            }
            return null;
        }

        private Expander CreateCategory(string category)
        {
            // Categories with no stored state default to expanded.
            if (!_expanderSettings.TryGetValue(category, out bool expanded))
            {
                expanded = true;
            }
            Expander expander = new Expander
            {
                Style = _expanderStyle,
                Header = category,
                IsExpanded = expanded
            };
            // Both events go to one handler that stores the current IsExpanded under the header
            // text.
            expander.Expanded += Expand_Changed;
            expander.Collapsed += Expand_Changed;
            // Only expanders after the first get a top margin.
            expander.Margin = CategoryStack.Children.Count > 0 ? _categoryExpanderMargin : new Thickness(0);
            StackPanel propertyStackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                MinHeight = 20,
                Margin = _categoryMargin
            };
            expander.Content = propertyStackPanel;
            CategoryStack.Children.Add(expander);
            return expander;
        }

        private void Expand_Changed(object sender, RoutedEventArgs e)
        {
            if (sender is Expander expander)
            {
                // The key is the current header text, so a recycled expander records its state
                // under its new category.
                _expanderSettings[expander.Header.ToString()] = expander.IsExpanded;
            }
        }

        private UIElement RecyclePropertyView(Type editorType, object[] args)
        {
            foreach (UIElement element in _waitingPropertyViews)
            {
                // A view needs the exact runtime type; if it implements IEditorMutableArgs, its
                // EditorArgs must also be == to args, which for arrays compares references.
                if (editorType == element.GetType())
                {
                    IEditorMutableArgs mutableArgs = element as IEditorMutableArgs;
                    if (mutableArgs == null || mutableArgs.EditorArgs == args)
                    {
                        // The method returns right after Remove, so the list is not enumerated
                        // again once it has changed.
                        _waitingPropertyViews.Remove(element);
                        return element;
                    }
                }
            }
            return null;
        }

        private Expander RecycleCategory(string category)
        {
            Expander expander = null;
            if (_waitingCategories.Count > 0)
            {
                // Takes the oldest waiting expander, relabels it and sets its margin and expanded
                // state as CreateCategory would; its event handlers stay attached from creation.
                expander = _waitingCategories[0];
                expander.Header = category;
                expander.Margin = CategoryStack.Children.Count > 0 ? _categoryExpanderMargin : new Thickness(0);
                if (!_expanderSettings.TryGetValue(category, out bool expanded))
                {
                    expanded = true;
                }
                expander.IsExpanded = expanded;
                _waitingCategories.RemoveAt(0);
                CategoryStack.Children.Add(expander);
            }
            return expander;
        }

        private void RemoveAllCategories()
        {
            // Views are moved out of each expander before it is queued, so a recycled expander
            // starts empty.
            foreach (Expander category in GetExpanders())
            {
                RemoveCategoryPanels(category);
                _waitingCategories.Add(category);
            }
            // Children are cleared only after the loop, because GetExpanders enumerates
            // CategoryStack.Children lazily.
            CategoryStack.Children.Clear();
        }

        private void RemoveCategoryPanels(Expander expander)
        {
            if (expander?.Content is StackPanel propertyStackPanel)
            {
                foreach (UIElement element in propertyStackPanel.Children)
                {
                    _waitingPropertyViews.Add(element);
                }
                propertyStackPanel.Children.Clear();
            }
        }

        private IEnumerable<Expander> GetExpanders()
        {
            // Any children of CategoryStack that are not Expanders are skipped.
            foreach (object item in CategoryStack.Children)
            {
                if (item is Expander expander)
                {
                    yield return expander;
                }
            }
        }

        private IEnumerable<IPropertyViewModel> GetViewModels()
        {
            // Yields lazily, walking expanders and then the views inside them in display order.
            foreach (Expander expander in GetExpanders())
            {
                if (expander.Content is StackPanel propertyStackPanel)
                {
                    foreach (UIElement element in propertyStackPanel.Children)
                    {
                        if (element is FrameworkElement frameworkElement
                            && frameworkElement.DataContext is IPropertyViewModel viewModel)
                        {
                            yield return viewModel;
                        }
                    }
                }
            }
        }
    }
}
