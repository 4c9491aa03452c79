using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using System.ComponentModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using static Logging;

namespace Signage.LiveData
{
    /// <summary>Encapsulates state data about a LiveDataEvent band.</summary>
    public class BandViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly List<LabelViewModel> _labelViewModels;
        private readonly List<LabelViewModel> _highlightedLabelViewModels;

        private bool _isInitialized;

        /// <summary>Gets id of VisibilityGroup property.</summary>
        public const string VisibilityGroupPropertyName = "VisibilityGroup";

        private LiveDataLabelVisibilityGroup _visibilityGroup;

        /// <summary>Gets id of Left property.</summary>
        public const string LeftPropertyName = "Left";

        private double _left;

        /// <summary>Gets id of Top property.</summary>
        public const string TopPropertyName = "Top";

        private double _top;

        /// <summary>Gets id of Width property.</summary>
        public const string WidthPropertyName = "Width";

        /// <summary>Gets id of Height property.</summary>
        public const string HeightPropertyName = "Height";

        /// <summary>Gets id of DesignedWidth property.</summary>
        public const string DesignedWidthPropertyName = "DesignedWidth";

        /// <summary>Gets id of DesignedHeight property.</summary>
        public const string DesignedHeightPropertyName = "DesignedHeight";

        /// <summary>
        /// NaN width and height mean not yet measured; the designed sizes start as infinity.
        /// </summary>
        private double _width = double.NaN;

        private double _height = double.NaN;

        private double _designedWidth = double.PositiveInfinity;

        private double _designedHeight = double.PositiveInfinity;

        /// <summary>Constructs a BandViewModel of the specified type with the specified template.</summary>
        /// <param name="bandType">The type of band being view modeled.</param>
        /// <param name="template">Describes how the band should display.</param>
        /// <param name="labelFactory">Constructs LabelViewModel instances.</param>
        public BandViewModel(BandType bandType, BandTemplate template, ILabelFactory labelFactory)
        {
            BandType = bandType;
            _labelViewModels = template.ItemData.Select(itemData => labelFactory.CreateViewModel(itemData)).ToList();
            _highlightedLabelViewModels = template.HighlightedItemData.Select(itemData => labelFactory.CreateViewModel(itemData)).ToList();
        }

        /// <summary>Gets the view models for the items in the normal container.</summary>
        public IEnumerable<LabelViewModel> LabelViewModels
        {
            get { return _labelViewModels.AsReadOnly(); }
        }

        /// <summary>Gets the view models for the items in the highlighted container.</summary>
        public IEnumerable<LabelViewModel> HighlightedLabelViewModels
        {
            get { return _highlightedLabelViewModels.AsReadOnly(); }
        }

        /// <summary>Performs initialization.</summary>
        public void Initialize(LiveDataContainer container)
        {
            // Only the first call subscribes to label changes, so calling again never doubles the
            // event handlers.
            if (_isInitialized)
                return;

            _isInitialized = true;

            foreach (var labelViewModel in AllLabelViewModels)
            {
                labelViewModel.Initialize(container);
                labelViewModel.PropertyChanged += LabelViewModel_PropertyChanged;
            }
        }

        private void LabelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                var labelViewModel = (LabelViewModel) sender;
                OnLabelTextChanged(new LabelViewModelEventArgs(labelViewModel, this));
            }
        }

        /// <summary>Gets whether this has highlighted layouts which respond to highlighting.</summary>
        public bool HasHighlightedLabelBehavior
        {
            get { return _labelViewModels.Any(vm => vm.HasHighlightedBackground || vm.HasHighlightedFilter); }
        }

        /// <summary>Toggles the highlighted state of the specified LabelViewModel.</summary>
        public void ToggleHighlightedLabel(LabelViewModel labelViewModel)
        {
            labelViewModel.IsHighlighted = !labelViewModel.IsHighlighted;

            if (labelViewModel.IsHighlighted)
            {
                // Highlighting one label clears the others in the normal group, so at most one is
                // highlighted there; highlighted-group labels are untouched.
                foreach (LabelViewModel otherLabelViewModel in _labelViewModels.Except(Enumerable.Repeat(labelViewModel, 1)))
                    otherLabelViewModel.IsHighlighted = false;
            }
        }

        /// <summary>Updates data contexts in this and child band view models.</summary>
        public void UpdateHighlightedIndex(int dataIndex, IEnumerable<int> highlightedIndices)
        {
            // Switches to the highlighted group only if this row's index is listed and there are
            // highlighted labels to show; otherwise the normal labels stay visible.
            VisibilityGroup = (highlightedIndices != null && _highlightedLabelViewModels.Any() && highlightedIndices.Contains(dataIndex))
                ? LiveDataLabelVisibilityGroup.Highlight
                : LiveDataLabelVisibilityGroup.Normal;
        }

        /// <summary>Gets the highlighted filter based upon personalization values, or null if personalization isn't being used.</summary>
        /// <returns>The highlighted filter.</returns>
        public string HighlightedFilter
        {
            get
            {
                var values = _labelViewModels.Where(vm => vm.IsHighlighted && vm.FieldData != null && !string.IsNullOrEmpty(vm.FieldData.HighlightedFilter))
                    .Select(vm => vm.FieldData.HighlightedFilter);

                // Filters of all highlighted labels are joined with '&', for example "a" and "b"
                // give "a&b"; null when none apply.
                return !values.Any() ? null : string.Join("&", values);
            }
        }

        /// <summary>Gets which LabelViewModels are visible in the band.</summary>
        public LiveDataLabelVisibilityGroup VisibilityGroup
        {
            get { return _visibilityGroup; }
            set
            {
                if (_visibilityGroup != value)
                {
                    _visibilityGroup = value;
                    RaisePropertyChanged(VisibilityGroupPropertyName);
                }
            }
        }

        /// <summary>Returns the visibility group the specified LabelViewModel pertains to or null if it's not one held by this.</summary>
        /// <param name="labelViewModel">The LabelViewModel to search for.</param>
        /// <returns>LiveDataLabelVisibilityGroup.Normal if it's in the normal container,
        /// LiveDataLabelVisibilityGroup.Highlight if it's in the highlighted one,
        /// or null if it's not in either.</returns>
        public LiveDataLabelVisibilityGroup? VisibilityGroupForLabel(LabelViewModel labelViewModel)
        {
            if (_labelViewModels.Contains(labelViewModel))
                return LiveDataLabelVisibilityGroup.Normal;

            if (_highlightedLabelViewModels.Contains(labelViewModel))
                return LiveDataLabelVisibilityGroup.Highlight;

            return null;
        }

        /// <summary>Gets the type of band that this is.</summary>
        public BandType BandType { get; }

        /// <summary>Gets both normal and highlighted LabelViewModels.</summary>
        public IEnumerable<LabelViewModel> AllLabelViewModels
        {
            get { return _labelViewModels.Concat(_highlightedLabelViewModels); }
        }

        /// <summary>Gets or sets the left offset of the LiveDataBand in user space.</summary>
        public double Left
        {
            get { return _left; }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    RaisePropertyChanged(LeftPropertyName);
                }
            }
        }

        /// <summary>Gets or sets the top offset of the LiveDataBand in user space.</summary>
        public double Top
        {
            get { return _top; }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    RaisePropertyChanged(TopPropertyName);
                }
            }
        }

        /// <summary>Gets or sets the width of the LiveDataBand in user space.</summary>
        public double Width
        {
            get { return _width; }
            set
            {
                value = ScrubWidthHeight(value);
                if (_width != value)
                {
                    _width = value;
                    RaisePropertyChanged(WidthPropertyName);
                }
            }
        }

        private static double ScrubWidthHeight(double value)
        {
            // Negative sizes become 0 while NaN passes through, so an unmeasured size stays NaN;
            // for example -3 gives 0.
            return (double.IsNaN(value) == false) && (value < 0) ? 0 : value;
        }

        /// <summary>Gets or sets the height of the LiveDataBand in user space.</summary>
        public double Height
        {
            get { return _height; }
            set
            {
                value = ScrubWidthHeight(value);
                if (_height != value)
                {
                    _height = value;
                    RaisePropertyChanged(HeightPropertyName);
                }
            }
        }

        /// <summary>Gets the bounds of the LiveDataBand in user space.</summary>
        public LiveDataRect Bounds
        {
            get { return new LiveDataRect(Left, Top, Width, Height); }
        }

        /// <summary>Gets or sets the width in which the LiveDataBand was originally designed on.</summary>
        public double DesignedWidth
        {
            get { return _designedWidth; }
            set
            {
                if (_designedWidth != value)
                {
                    _designedWidth = value;
                    RaisePropertyChanged(DesignedWidthPropertyName);
                }
            }
        }

        /// <summary>Gets or sets the height in which the LiveDataBand was originally designed on.</summary>
        public double DesignedHeight
        {
            get { return _designedHeight; }
            set
            {
                if (_designedHeight != value)
                {
                    _designedHeight = value;
                    RaisePropertyChanged(DesignedHeightPropertyName);
                }
            }
        }

        /// <summary>Updates the field data values using the specified container and optional VariableSetEventArgs.</summary>
        /// <param name="container">The LiveDataContainer context containing the data values.</param>
        /// <param name="variableSetEventArgs">Variable set event args, or null if none being sent.</param>
        public void UpdateFieldDataValues(LiveDataContainer container, VariableSetEventArgs variableSetEventArgs = null)
        {
            foreach (var labelViewModel in AllLabelViewModels)
                labelViewModel.UpdateFieldDataValue(container, variableSetEventArgs);
        }

        /// <summary>Updates the field data values pertaining to the specified duration.</summary>
        /// <param name="duration">The page duration to update.</param>
        public void AutoPaginate(int duration)
        {
            foreach (var labelViewModel in AllLabelViewModels)
            {
                if (labelViewModel.FieldData != null && labelViewModel.FieldData.Pagination is FreeFormItemPaginationAutomatic && (labelViewModel.FieldData.Pagination as FreeFormItemPaginationAutomatic).PageDuration == duration)
                {
                    if (labelViewModel.CurrentPageIndex != null)
                    {
                        // Only labels whose automatic pagination matches this duration advance;
                        // the first step sets page 1 and resets HasShownAllPages.
                        labelViewModel.CurrentPageIndex = labelViewModel.CurrentPageIndex == null ? null : labelViewModel.CurrentPageIndex + 1;
                    }
                    else
                    {
                        labelViewModel.CurrentPageIndex = 1;
                        labelViewModel.HasShownAllPages = false;
                    }
                }
            }
        }

        public bool CanRetrieveMedia
        {
            // Reads the first label only; a band with no labels reports true.
            get { return AllLabelViewModels.FirstOrDefault()?.CanRetrieveMedia ?? true; }
            set
            {
                foreach (var labelViewModel in AllLabelViewModels)
                    labelViewModel.CanRetrieveMedia = value;
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Occurs when a property value is changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>Occurs when the Text property of a held LabelViewModel has been changed.</summary>
        public event EventHandler<LabelViewModelEventArgs> LabelTextChanged;

        protected virtual void OnLabelTextChanged(LabelViewModelEventArgs e)
        {
            var handler = LabelTextChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>Assigns dimension properties from the specified source.</summary>
        /// <param name="source">The source to assign from.</param>
        public void AssignDimensions(BandViewModel source)
        {
            DesignedWidth = source.DesignedWidth;
            DesignedHeight = source.DesignedHeight;
            Width = source.Width;
            Height = source.Height;

            AssignLabelDimensions(LabelViewModels, source.LabelViewModels);
            AssignLabelDimensions(HighlightedLabelViewModels, source.HighlightedLabelViewModels);
        }

        private void AssignLabelDimensions(IEnumerable<LabelViewModel> targetLabels, IEnumerable<LabelViewModel> sourceLabels)
        {
            // Labels are paired by position, so a count mismatch logs an error and copies no label
            // sizes.
            if (targetLabels.Count() != sourceLabels.Count())
            {
                Logger.ErrorFormat("BandViewModel.AssignLabelDimensions: label count mismatch: target = {0}, source = {1}", targetLabels.Count(), sourceLabels.Count());
                return;
            }

            // ReSharper disable once PossibleMultipleEnumeration
            foreach (var d in targetLabels.Zip(sourceLabels, (target, source) => new {Target = target, Source = source}))
                d.Target.AssignDimensions(d.Source);
        }

        /// <summary>Gets whether this has been disposed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>Destructs this instance.</summary>
        ~BandViewModel()
        {
            Dispose(false);
        }

        /// <summary>Releases managed references that could prevent garbage collection.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var labelViewModel in AllLabelViewModels)
                    labelViewModel.Dispose();
            }

            // Set even on the finalizer path, where labels are not disposed.
            IsDisposed = true;
        }
    }
}
