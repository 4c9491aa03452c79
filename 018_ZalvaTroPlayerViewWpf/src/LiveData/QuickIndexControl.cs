/*
 * Shows a floating letter badge while a quick-index swipe runs over a list label, and positions it
 * from the swipe. QuickIndexControl builds a rounded Border holding a TextBlock and sets a fresh
 * QuickIndexViewModel on the live data view model. It turns each gesture point into a ratio from 0
 * to 1 along the scroll axis and stores that ratio on the view model. Two multi-value converters
 * place the badge on the template view's canvas: one puts it beside the label on the cross axis,
 * on the side with more room, and the other slides it along the label by the ratio. Remove takes
 * the badge down again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Signage.LiveData;

using ContentManager.DataModel;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.PlayerViewWpf.Gestures;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	/// <summary>
	/// A controller for QuickIndexData behavior.
	/// </summary>
	internal class QuickIndexControl
	{

		#region Fields
		private readonly LiveDataPlayerView _playerView;
        private readonly FrameworkElement _label;
        /// <summary>
        /// Set once by CreateLetterBorder in the constructor; QuickIndexLetterLabel casts its
        /// Child, so the child must stay a TextBlock.
        /// </summary>
        private Border _letterBorder;
		#endregion
        
        #region Properties
        private LiveDataViewModel ViewModel
        {
            get { return _playerView.ViewModel; }
        }

        /// <summary>
        /// Looked up from the player view on every read instead of being cached.
        /// </summary>
        private TemplatePlayerView TemplateView
        {
            get { return TemplatePlayerView.GetTemplateView(_playerView); }
        }

        public QuickIndexData Data { get; private set; }

        private TextBlock QuickIndexLetterLabel
        {
            get { return (TextBlock)_letterBorder.Child; }
        }
        #endregion
        
        #region Construction
        /// <summary>
        /// Order matters: the border must exist before Initialize binds its TextBlock, and
        /// ViewModel.QuickIndex must be assigned before Update stores the first ratio, or Update
        /// logs an error and returns. Throws ArgumentNullException for any null argument.
        /// </summary>
        public QuickIndexControl(LiveDataPlayerView playerView, FrameworkElement label, QuickIndexData data, Point startPoint)
        {
            _playerView = playerView ?? throw new ArgumentNullException(nameof(playerView));
            _label = label ?? throw new ArgumentNullException(nameof(label));

            Data = data ?? throw new ArgumentNullException(nameof(data));
            CreateLetterBorder();

            ViewModel.QuickIndex = new QuickIndexViewModel();
            Update(startPoint);
            Initialize();
        }

        private void CreateLetterBorder()
        {
            // The background is black at alpha 153 of 255, about 60% opaque. Width is bound to the
            // border's own ActualHeight so the badge stays square; a badge 40 high is 40 wide.
            _letterBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(153, 0, 0, 0)),
                CornerRadius = new CornerRadius(6)
            };
            _letterBorder.SetBinding(FrameworkElement.WidthProperty,
                new Binding
                {
                    RelativeSource = RelativeSource.Self,
                    Path = new PropertyPath(FrameworkElement.ActualHeightProperty)
                }
            );
            // Z-index 100 draws the badge above its siblings, and it is marked as not pilable for
            // PilePanel.
            Canvas.SetZIndex(_letterBorder, 100);
            PilePanel.SetPilable(_letterBorder, false);
            _letterBorder.Child = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// True only while the label is connected to a presentation source, which PointFromScreen
        /// needs; gestures that arrive after the label has left the visual tree are ignored.
        /// </summary>
        private bool IsLabelValid
        {
            get { return _label != null && PresentationSource.FromVisual(_label) != null; }
        }

        private void Update(Point pt)
        {
		    if(ViewModel.QuickIndex == null)
            {
                Logging.Logger.Error("UpdateQuickIndex: _viewModel.QuickIndex not assigned!");
                return;
            }

            // The point is in label coordinates, so dividing by the label's size on the scroll
            // axis gives a fraction, which is then clamped to 0..1. For a horizontal label 200
            // wide, X = 250 gives 1.25, clamped to 1, and X = -10 gives 0.
            var ratio = (Data.Orientation == ScrollOrientation.HorizontalScroll) ? (pt.X / _label.ActualWidth) : (pt.Y / _label.ActualHeight);
            ratio = Math.Max(0, Math.Min(1, ratio));
            ViewModel.QuickIndex.Ratio = (float)ratio;
        }
        #endregion
        
        #region Public API
        private void Initialize()
        {
            // Copies the list's text format at twice its font size onto the badge text; the text
            // itself is bound to QuickIndex.Text on the view model.
            WpfTextFormatViewModel vm = new WpfTextFormatViewModel(Data.TextFormat, _playerView.Player.Context);
            vm.FontSize *= 2;
            vm.SetTextBlockTextBindings(QuickIndexLetterLabel);
            QuickIndexLetterLabel.SetBinding(TextBlock.TextProperty,
                    new Binding("QuickIndex.Text")
                    {
                        Source = ViewModel
                    }
            );

            // Horizontal lists move the letter along X with the ratio and keep it beside the label
            // in Y; vertical ones move it along Y with the ratio and keep it beside the label in X.
            if (Data.Orientation == ScrollOrientation.HorizontalScroll)
            {
                CreateHorizontalScrollBindings();
            }
            else // vertical
            {
                BindForVerticalScroll();
            }

            // The badge joins the template view only after all its bindings are in place, and
            // HandleQuickIndexBegin is then given the swipe's data.
            TemplateView.Children.Add(_letterBorder);

            ViewModel.HandleQuickIndexBegin(Data);
        }

        /// <summary>
        /// The three sources are added in the order the converter reads them: badge height, label
        /// height, template height.
        /// </summary>
        private void CreateHorizontalScrollBindings()
        {
            TemplatePlayerView templateView = TemplateView;
            var topMulti = new MultiBinding
            {
                Converter = new QuickIndexFlushToLabelConverter(templateView, _label, Orientation.Horizontal)
            };
            topMulti.Bindings.Add(new Binding
            {
                Source = _letterBorder,
                Path = new PropertyPath(FrameworkElement.ActualHeightProperty)
            });
            topMulti.Bindings.Add(new Binding
            {
                Source = _label,
                Path = new PropertyPath(FrameworkElement.ActualHeightProperty)
            });
            topMulti.Bindings.Add(new Binding
            {
                Source = templateView,
                Path = new PropertyPath(FrameworkElement.ActualHeightProperty)
            });
            _letterBorder.SetBinding(Canvas.TopProperty, topMulti);

            BindToRatio(Canvas.LeftProperty, Orientation.Horizontal, FrameworkElement.ActualWidthProperty);
        }

        /// <summary>
        /// Mirror of the horizontal case using widths: Canvas.Left puts the badge beside the label
        /// and Canvas.Top follows the ratio.
        /// </summary>
        private void BindForVerticalScroll()
        {
            TemplatePlayerView templateView = TemplateView;
            var leftMulti = new MultiBinding
            {
                Converter = new QuickIndexFlushToLabelConverter(templateView, _label, Orientation.Vertical)
            };
            leftMulti.Bindings.Add(new Binding
            {
                Source = _letterBorder,
                Path = new PropertyPath(FrameworkElement.ActualWidthProperty)
            });
            leftMulti.Bindings.Add(new Binding
            {
                Source = _label,
                Path = new PropertyPath(FrameworkElement.ActualWidthProperty)
            });
            leftMulti.Bindings.Add(new Binding
            {
                Source = templateView,
                Path = new PropertyPath(FrameworkElement.ActualWidthProperty)
            });
            _letterBorder.SetBinding(Canvas.LeftProperty, leftMulti);

            BindToRatio(Canvas.TopProperty, Orientation.Vertical, FrameworkElement.ActualHeightProperty);
        }

        /// <summary>
        /// Binds the letter's position along the scroll axis to the swipe ratio, given the letter's
        /// and the label's size on that axis.
        /// </summary>
        private void BindToRatio(DependencyProperty position, Orientation orientation, DependencyProperty size)
        {
            // With the ratio as the third source, the badge moves each time Update stores a new
            // ratio, and the two sizes recompute it after layout changes.
            var multi = new MultiBinding
            {
                Converter = new QuickIndexRatioConverter(TemplateView, _label, orientation)
            };
            multi.Bindings.Add(new Binding
            {
                Source = _letterBorder,
                Path = new PropertyPath(size)
            });
            multi.Bindings.Add(new Binding
            {
                Source = _label,
                Path = new PropertyPath(size)
            });
            multi.Bindings.Add(new Binding
            {
                Source = ViewModel,
                Path = new PropertyPath("QuickIndex.Ratio")
            });
            _letterBorder.SetBinding(position, multi);
        }

        public void HandleGestureProgress(GestureProgressEventArgs e)
        {
            if (IsLabelValid)
            {
                // Gesture coordinates are screen coordinates; they are mapped into the label's own
                // space before Update computes the ratio.
                var pt = _label.PointFromScreen(new Point(e.SourceArgs.X, e.SourceArgs.Y));
                Update(pt);
            }
        }
        
        /// <summary>
        /// Clears the effect bindings on the badge text, then detaches the badge only if the
        /// template view still holds it.
        /// </summary>
        public void Remove()
        {
            WpfTextFormatViewModel.ClearEffectDataBinding(QuickIndexLetterLabel);

            TemplatePlayerView container = TemplateView;
            if(container.Children.Contains(_letterBorder))
            {
                container.Children.Remove(_letterBorder);
            }
        }
        #endregion

    }

	/// <summary>
	/// Supports the positioning of the QuickIndex letter flush to the label value.
	/// </summary>
	internal class QuickIndexFlushToLabelConverter : IMultiValueConverter
	{

        #region Fields
	    private readonly TemplatePlayerView _templateView;
	    private readonly FrameworkElement _label;
	    private readonly Orientation _orientation;
	    #endregion
        
        #region Construction
	    public QuickIndexFlushToLabelConverter(TemplatePlayerView templateView, FrameworkElement label, Orientation orientation)
		{
            if(templateView == null)
            {
                throw new ArgumentNullException(nameof(templateView));
            }
            if(label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

		    _templateView = templateView;
		    _label = label;
	        _orientation = orientation;
		}
        #endregion
        
        #region IMultiValueConverter Members
        /// <summary>
        /// Returns the badge's cross-axis canvas coordinate. Values arrive as badge length, label
        /// length and template length on the cross axis, and anything that is not a boxed double
        /// becomes an ArgumentException.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
		    if(values.Length != 3)
		    {
                throw new ArgumentException("Expected three arguments: letter.[Height/Width], label.Actual[Height/Width], templateView.Actual[Height/Weight]");
		    }
            
		    double letterLength;
		    double labelLength;
		    double templateLength;
		    try
            {
                letterLength = (double) values[0];
                labelLength = (double) values[1];
                templateLength = (double) values[2];
            }
            catch(InvalidCastException)
		    {
                throw new ArgumentException("Expected three arguments: letter.[Height/Width], label.Actual[Height/Width], templateView.Actual[Height/Weight]");
            }

		    // TransformToAncestor needs the label to sit inside the template view; otherwise the
		    // badge is placed at 0.
		    if(!_label.IsDescendantOf(_templateView))
		    {
		        return 0.0;
		    }

		    // start is the label's offset inside the template on the cross axis: Y for horizontal
		    // lists, X for vertical ones.
		    var origin = _label.TransformToAncestor(_templateView).Transform(new Point(0, 0));
		    double start = (_orientation == Orientation.Horizontal) ? origin.Y : origin.X;

		    // If the label's midpoint lies before the template's midpoint, the badge goes just
		    // past the label's far edge; otherwise it goes just before the near edge. Template
		    // 1000 high, label at Y 100 and 200 high: 200 < 500, so Top = 300. Label at Y 700: 800
		    // >= 500, so a badge 50 high gets Top = 650.
		    return (((labelLength/2) + start) < (templateLength/2)) ? start + labelLength : start - letterLength;
		}

		/// <summary>
		/// Only UnsetValue entries come back, so nothing is written to the sources.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
            return new object[]
            {
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue
            };
		}
		#endregion
	}

    /// <summary>
    /// Adjusts the value of the QuickIndex ratio to be offset from the documented ratio when the Label
    /// is not displayed in the exact visual coordinates of the DocumentPanel used by the
    /// LiveDataPlayerView.
    /// </summary>
	internal class QuickIndexRatioConverter : IMultiValueConverter
    {

        #region Fields
        private readonly TemplatePlayerView _templateView;
        private readonly FrameworkElement _label;
        private readonly Orientation _orientation;
        #endregion
        
        #region Construction
		public QuickIndexRatioConverter(TemplatePlayerView templateView, FrameworkElement label, Orientation orientation)
		{
            if(templateView == null)
            {
                throw new ArgumentNullException(nameof(templateView));
            }
            if(label == null)
            {
                throw new ArgumentNullException(nameof(label));
            }

		    _templateView = templateView;
		    _label = label;
		    _orientation = orientation;
		}
        #endregion

        #region IMultiValueConverter Members
        /// <summary>
        /// Returns the badge's canvas coordinate on the scroll axis: the label's offset in the
        /// template plus the ratio times the room left for the badge inside the label. Label at X
        /// 100, 400 wide, badge 40 wide, ratio 0.5: 100 + 0.5 * 360 = 280. Ratio 0 aligns the badge
        /// with the label's start and ratio 1 with its end.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            if(values.Length != 3)
            {
                throw new ArgumentException("Expected three arguments: letter.[Width/Height], label.Actual[Width/Height], ratio");
            }

            double letterLength;
            double labelLength;
            float ratio;
            try
            {
                letterLength = (double) values[0];
                labelLength = (double) values[1];
                // The ratio must arrive boxed as a float, as Update stores it; a boxed double
                // fails the unboxing and surfaces as ArgumentException.
                ratio = (float) values[2];
            }
            catch(InvalidCastException)
            {
                throw new ArgumentException("Expected three arguments: letter.[Width/Height], label.Actual[Width/Height], ratio");
            }

            // As in the flush converter, a label outside the template view places the badge at 0.
            if(!_label.IsDescendantOf(_templateView))
            {
                return 0;
            }

            var labelVis = _label;
            var templateVis = _templateView;

			var origin = labelVis.TransformToAncestor(templateVis).Transform(new Point(0, 0));
		    double locationVal = (_orientation == Orientation.Horizontal) ? origin.X : origin.Y;

            return locationVal + ratio*(labelLength - letterLength);
        }

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
            return new object[]
            {
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue
            };
		}
		#endregion
	}

}
