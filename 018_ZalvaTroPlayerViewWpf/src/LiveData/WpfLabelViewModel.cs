/*
 * Adds WPF rendering to a live data label view model. It hands out Media as an ImageSource, turns
 * retrieved cached images into images and brushes, and composes a Background brush lazily. Changes
 * to IsHighlighted, the text format's FrameBackground, or the background brush in use mark the
 * background dirty and raise "Background". The next read of Background then rebuilds it. Static
 * members build band view models wired to a WPF label factory and let a FrameworkElement carry a
 * BandViewModel as an attached property.
 */
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

using ContentManager.DataModel;
using Signage;
using Signage.Contents;
using Signage.LiveData;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	internal class WpfLabelViewModel : LabelViewModel
	{
		public WpfLabelViewModel(FieldData fieldData, IPlayerContext context)
			: base(fieldData, context)
		{ }

		public WpfLabelViewModel(FieldData fieldData, IPlayerContext context, TextFormatViewModel textFormat)
			: base(fieldData, context, textFormat)
		{ }

		//*********************************************************************
		//
		// Public Methods
		//
		//*********************************************************************
		#region Public Methods

		public bool TryGetMediaAsImageSource(out ImageSource result, out bool maybeAnimatedGif)
		{
			// Media counts only when it is an ImageSource; otherwise both out values are reset and
			// false is returned.
			var resultBrush = this.Media as ImageSource;
			if (resultBrush != null)
			{
				result = resultBrush;
				maybeAnimatedGif = this.MediaMaybeAnimatedGif;
				return true;
			}
			
			result = null;
			maybeAnimatedGif = false;
			return false;
		}

        protected override object HandleImageRetrieved(CachedDocument cachedImage)
        {
            // Each retrieved cached image becomes a WPF image source, which is returned as this
            // handler's result.
            return WpfImageConverter.SourceFrom(cachedImage);
        }

		#endregion

		//*********************************************************************
		//
		// Overrides
		//
		//*********************************************************************
		#region Overrides

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.PropertyName == "IsHighlighted")
			{
				// Toggling highlight only changes the composed brush when the two backgrounds
				// differ, so an equal pair skips the invalidation.
				if (_unhighlightedBackground != _highlightedBackground)
					this.InvalidateBackground();
			}
		}

		#endregion

		//*********************************************************************
		//
		// Protected Methods
		//
		//*********************************************************************
		#region Overrides

		/// <summary>
		/// Handle changes to the <see cref="TextFormatViewModel"/> and calls
		/// <see cref="LabelViewModel.InvalidateBackground"/> if necessary.
		/// </summary>
		/// <param name="propertyName">The name of the <see cref="TextFormatViewModel"/> property that has changed.</param>
		protected override void HandleTextFormatPropertyChanged(string propertyName)
		{
			// FrameBackground is the only text format property that feeds into the composed
			// background.
			if (propertyName == "FrameBackground")
				this.InvalidateBackground();
		}

		#endregion

		#region Public Properties

		public Brush UnhighlightedBackground
		{
			get { return _unhighlightedBackground; }
			set
			{
				// Only the brush in use triggers a rebuild: a new unhighlighted brush while
				// highlighted is just stored until highlight turns off.
				if (_unhighlightedBackground != value)
				{
					_unhighlightedBackground = value;
					if (this.IsHighlighted == false)
						this.InvalidateBackground();
				}
			}
		}

		public Brush HighlightedBackground
		{
			get { return _highlightedBackground; }
			set
			{
				if (_highlightedBackground != value)
				{
					_highlightedBackground = value;
					if (this.IsHighlighted == true)
						this.InvalidateBackground();
				}
			}
		}

		public Brush Background
		{
			get
			{
				// The brush is composed on first read after invalidation, not when the inputs
				// change.
				this.EnsureBackgroundComputed();
				return _background;
			}
		}

		public WpfTextFormatViewModel WpfTextFormat
		{
			// Null when the text format is not a WPF one; the background logic then treats the
			// frame background as absent.
			get { return this.TextFormat as WpfTextFormatViewModel; }
		}

		#endregion

		//*********************************************************************
		//
		// Protected Methods
		//
		//*********************************************************************
		#region Overrides

		protected override TextFormatViewModel CreateTextFormatViewModel(TextFormat tf)
		{
			// Text formats built through this hook are WPF ones, which WpfTextFormat and the
			// measurer cast to.
			return new WpfTextFormatViewModel(tf, this.Context);
		}

		protected override void InvalidateBackground()
		{
			// Dropping the cached brush and raising the change makes bound readers call the getter
			// again, which recomputes it.
			_isBackgroundDirty = true;
			_background = null;
			this.RaisePropertyChanged(BackgroundPropertyName);
		}

		#endregion

		//*********************************************************************
		//
		// Private Methods
		//
		//*********************************************************************
		#region Private Methods

		private void EnsureBackgroundComputed()
		{
			if (!_isBackgroundDirty)
				return;

			var tf = this.WpfTextFormat;
			// A null or Transparent frame background is treated as no frame background.
			var frameBackgroundBrush = 
				tf == null || tf.FrameBackground == null || tf.FrameBackground == Brushes.Transparent 
				? null : tf.FrameBackground;
			var background = this.IsHighlighted ? _highlightedBackground : _unhighlightedBackground;
			// Both brushes present with an image background gives a composite. A non-image
			// background gives just the frame brush. If only one is present, that one is used, and
			// if neither, the result is null.
			if (frameBackgroundBrush != null && background != null)
			{
				var bgImageBrush = background as ImageBrush;
				if (bgImageBrush == null)
					_background = frameBackgroundBrush;
				else 
				{
					// The image is drawn at its own size over a rectangle of the frame colour, so
					// transparent parts of the image show the frame colour.
					var rect = new Rect(0, 0, bgImageBrush.ImageSource.Width, bgImageBrush.ImageSource.Height);
					var visual = new DrawingVisual();
					using (var ctx = visual.RenderOpen())
					{
						ctx.DrawRectangle(frameBackgroundBrush, null, rect);
						ctx.DrawImage(bgImageBrush.ImageSource, rect);
					}
					_background = new VisualBrush(visual);
				}
			}
			else if (frameBackgroundBrush != null)
				_background = frameBackgroundBrush;
			else if (background != null)
				_background = background;
			else
				_background = null;
			// Later reads reuse _background until the next InvalidateBackground.
			_isBackgroundDirty = false;
		}

		protected override void HandleUnhighlightedBackgroundRetrieved(CachedDocument cachedImage)
        {
            // A null cached document clears the brush, and this goes through the setter so the
            // background is rebuilt if that brush is in use.
            this.UnhighlightedBackground = cachedImage == null ? null : WpfImageConverter.BrushFrom(cachedImage);
        }

        protected override void HandleHighlightedBackgroundRetrieved(CachedDocument cachedImage)
        {
            this.HighlightedBackground = (cachedImage == null) ? null : WpfImageConverter.BrushFrom(cachedImage);
        }

		#endregion
		
		//*********************************************************************
		//
		// Private Members
		//
		//*********************************************************************
		#region Private Members
		
		private Brush _unhighlightedBackground;
		private Brush _highlightedBackground;

		public const string BackgroundPropertyName = "Background";
		private Brush _background;
		private bool _isBackgroundDirty = true;
		
		#endregion

		//*********************************************************************
		//
		// Factory
		//
		//*********************************************************************
		#region Factory

		public static BandViewModel CreateBandViewModel(BandType bandType, BandTemplate template, IPlayerContext context, LiveDataContainer container)
		{
			// The band's labels are created through a WPF label factory, and the model is
			// initialized with the container before it is returned.
			var result = new BandViewModel(bandType, template, new WpfLabelFactory(context));
			result.Initialize(container);
			return result;
		}

		/// <summary>
		/// An attached property owned by FrameworkElement, so any element can carry the band view
		/// model it shows; unset elements return null.
		/// </summary>
		public static readonly DependencyProperty BandViewModelProperty =
			DependencyProperty.RegisterAttached("BandViewModel",
				typeof(BandViewModel),
				typeof(FrameworkElement),
				new PropertyMetadata(default(BandViewModel)));

		public static BandViewModel GetBandViewModel(FrameworkElement fe)
		{
			return (BandViewModel)fe.GetValue(BandViewModelProperty);
		}
		
		public static void SetBandViewModel(FrameworkElement fe, BandViewModel value)
		{
			fe.SetValue(BandViewModelProperty, value);
		}

		#endregion
	}
}
