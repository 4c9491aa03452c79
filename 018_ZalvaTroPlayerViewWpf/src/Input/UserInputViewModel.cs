/*
 * Base view model shared by user-input controls and attached to them through the
 * UserInputViewModel attached property, which the controls read back to find their model. It holds
 * the background, size, Text with its length limit and the Result, and raises every change
 * notification by posting through a SynchronizationHelper. When the input description names a
 * background URL, the constructor requests the cached document asynchronously. The callback posts
 * the conversion to a brush, and setting an image brush also resizes Width and Height to the
 * image.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ContentManager.Util;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using static Logging;
using Signage;
using Rect=System.Windows.Rect;
using ZalvaTro.PlayerViewWpf.Bindings;

namespace ZalvaTro.PlayerViewWpf.Input
{
	internal class UserInputViewModel : INotifyPropertyChanged
	{
		#region DataContext Property

		/// <summary>
		/// Registered with DependencyObject as owner so it can be attached to any element; it
		/// defaults to null, which the controls' as-casts treat as no model.
		/// </summary>
		public static readonly DependencyProperty UserInputViewModelProperty =
			DependencyProperty.RegisterAttached
			(
				"UserInputViewModel",
				typeof (UserInputViewModel),
				typeof (DependencyObject),
				new UIPropertyMetadata(null)
			);

		public static UserInputViewModel GetUserInputViewModel(DependencyObject obj)
		{
			return (UserInputViewModel)obj.GetValue(UserInputViewModelProperty);
		}

		public static void SetUserInputViewModel(DependencyObject obj, UserInputViewModel value)
		{
			obj.SetValue(UserInputViewModelProperty, value);
		}

		#endregion  DataContext Property


		readonly ContentManager.DataModel.UserInput _userInput;
		readonly IPlayerContext                     _context;
		readonly SynchronizationHelper              _syncHelper;

		#region Background

		public const string BackgroundPropertyName = "Background";

		Brush _background;
		public virtual Brush Background
		{
			get
			{
				if(_background != null)
				{
					return _background;
				}
				// Without an explicit brush, transparent inputs show through and others use the
				// system window brush.
				return (_userInput.IsTransparent) ? Brushes.Transparent : SystemColors.WindowBrush;
			}
			set
			{
				if(_background != value)
				{
					_background = value;
					InvokePropertyChanged("Background");

					// An image background sets the size: a 640 by 480 image sets Width to 640 and
					// Height to 480, replacing the 300 by 481 defaults.
					var imageBrush = _background as ImageBrush;
					if (imageBrush != null)
					{
						Width  = imageBrush.ImageSource.Width;
						Height = imageBrush.ImageSource.Height;
					}
				}
			}
		}

		#endregion

		#region Width

		public const string WidthPropertyName = "Width";

		double _width = 300;
		public double Width
		{
			get
			{
				return _width;
			}
			set
			{
				if(_width != value)
				{
					_width = value;
					InvokePropertyChanged("Width");
				}
			}
		}

		#endregion

		#region Height

		public const string HeightPropertyName = "Height";

		double _height = 481;
		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				if(_height != value)
				{
					_height = value;
					InvokePropertyChanged("Height");
				}
			}
		}

		#endregion

		#region Result

		public const string ResultPropertyName = "Result";

		UserInputResult _result;
		public UserInputResult Result
		{
			get
			{
				return _result;
			}
			set
			{
				if(_result != value)
				{
					_result = value;
					InvokePropertyChanged(ResultPropertyName);
				}
			}
		}

		#endregion

		string _text = string.Empty;
		public const string TextPropertyName = "Text";

		public string Text
		{
			get { return _text; }
			set
			{
				//Ensure no crashes can happen when we set a null value
				if (value == null)
				{
					value = string.Empty;
				}

				// A positive limit truncates, so a limit of 4 turns "12345" into "1234"; null
				// becomes empty first. Lowering MaxTextLength later doesn't trim the current text.
				if (MaxTextLength > 0 && value.Length > MaxTextLength)
				{
					value = value.Substring(0, MaxTextLength);
				}

				if (_text != value)
				{
					_text = value;
					InvokePropertyChanged(TextPropertyName);
				}
			}
		}

		public const string MaxTextLengthPropertyName = "MaxTextLength";

		int _maxTextLength;
		public int MaxTextLength
		{
			get { return _maxTextLength; }
			set
			{
				if( _maxTextLength != value)
				{
					_maxTextLength = value;
					InvokePropertyChanged(MaxTextLengthPropertyName);
				}
			}
		}

		#region PropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		protected void InvokePropertyChanged(string propertyName)
		{
			// Every notification, including those from subclasses, goes through the helper's Post
			// instead of raising the event directly.
			_syncHelper.Post(OnPropertyChanged, new PropertyChangedEventArgs(propertyName));
		}

		#endregion  PropertyChanged Implementation


		public UserInputViewModel(ContentManager.DataModel.UserInput userInput, IPlayerContext context)
		{
			_userInput  = userInput;
			_context    = context;
			_syncHelper = new SynchronizationHelper();

			if(!ContentManager.DataModel.DynamicUrl.IsNullOrEmpty(userInput.BackgroundUrl))
			{
				((ICachedDocumentRequester)Signage.Settings.DownloadService).RequestCachedDocument(userInput.BackgroundUrl, context, StrategyInfo.Any)
				                                .RetrieveOnceAsync(BackgroundImageRetrieved);
			}
		}

		void BackgroundImageRetrieved(CachedDocument image, Exception error)
		{
			// On failure only the error is logged and the background stays at its fallback.
			if(image.HasContent)
			{
				_syncHelper.Post(HandleBackgroundImageRetrieved, image);
			}
			else
			{
				Logger.Error("UserInputViewModel: Error retrieving background media at \"" + image.DynamicUrl + "\".", error);
			}
		}

		void HandleBackgroundImageRetrieved(CachedDocument image)
		{
			// The cached document is released once it has been turned into a brush.
			Background = ZalvaTro.PlayerViewWpf.Bindings.CachedImageToBrushConverter.BrushFromImage(image, Base.CachedImageType.ContentBackground);
			image.Release();
		}

		public virtual bool HasBackground()
		{
			// Only an explicitly set brush counts; transparency is reported separately by
			// IsTransparent.
			return _background != null;
		}

		public virtual bool IsTransparent()
		{
			return _userInput.IsTransparent;
		}
	}
}
