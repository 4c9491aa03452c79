/*
 * Holds the editable state of a point appearance (shape, size, fill color or use of the path
 * color, frame color and thickness), plus the path color used for the preview. Commands drive the
 * dialog, but submitting and picking a color happen elsewhere: they are sent as messages on the
 * default messenger. The color commands read the reply from the same message object once Send
 * returns. Whether the color commands are enabled is derived from Shape and ColorIsPathColor, so
 * those setters also raise the derived properties and refresh the commands.
 */
using ContentManager.DataModel.Wayfinding;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Windows.Input;
using Media = System.Windows.Media;

namespace ContentManager.UI.Wayfinding {
	public class PointAppearanceViewModel : ViewModelBase {
		public const string ShapePropertyName = "Shape";
		public const string SizePropertyName = "Size";
		private const string CanEditColorPropertyName = "CanEditColor";
		public const string ColorPropertyName = "Color";
		public const string ColorIsPathColorPropertyName = "ColorIsPathColor";
		private const string CanEditFrameColorPropertyName = "CanEditFrameColor";
		public const string FrameColorPropertyName = "FrameColor";
		public const string FrameThicknessPropertyName = "FrameThickness";
		public const string PathColorPropertyName = "PathColor";

		public class SubmitMessage { }

		public class GetColorMessage {
			public Media.Color Value { get; set; }
			public bool DidSubmit { get; set; }
		}
		
		private string _title = "Point Appearance";

		/// <summary>
		/// Shapes offered to the view, in display order.
		/// </summary>
		private readonly MarkerShape[] _allShapes = {
			MarkerShape.None,
			MarkerShape.Circle,
			MarkerShape.Triangle
		};

		private MarkerShape _shape;
		private int _size;
		private Media.Color _color = Media.Colors.CornflowerBlue;
		private bool _colorIsPathColor;
		private Media.Color _frameColor = Media.Colors.Black;
		private int _frameThickness;
		private Media.Color _pathColor = Media.Colors.Black;

		private readonly ICommand _submitCommand;
		private readonly RelayCommand _editColorCommand;
		private readonly RelayCommand _editFrameColorCommand;

		private bool _canSubmit = true;


		public PointAppearanceViewModel() {
			_submitCommand = new RelayCommand(Submit, GetCanSubmit);
			_editColorCommand = new RelayCommand(EditColor, GetCanEditColor);
			_editFrameColorCommand = new RelayCommand(EditFrameColor, GetCanEditFrameColor);
		}

		/// <summary>
		/// Gets or sets the <see cref="Title"/> property. This observable property 
		/// indicates the title of the window.
		/// </summary>
		public string Title {
			get { return _title; }
			set {
				if (_title != value) {
					_title = value;
					RaisePropertyChanged("Title");
				}
			}
		}

		public IEnumerable<MarkerShape> AllShapes {
			get {
				return _allShapes;
			}
		}
		public bool HasShape {
			get {
				return Shape != MarkerShape.None;
			}
		}
		public MarkerShape Shape {
			get {
				return _shape;
			}
			// HasShape, CanEditColor and CanEditFrameColor all depend on Shape, so their
			// notifications and both color commands' CanExecute are refreshed together. Choosing
			// None disables both color commands.
			set {
				if (_shape != value) {
					_shape = value;
					RaisePropertyChanged(ShapePropertyName);
					RaisePropertyChanged(CanEditColorPropertyName);
					RaisePropertyChanged(CanEditFrameColorPropertyName);
					RaisePropertyChanged("HasShape");
					_editColorCommand.RaiseCanExecuteChanged();
					_editFrameColorCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public int Size {
			get {
				return _size;
			}
			set {
				if (_size != value) {
					_size = value;
					RaisePropertyChanged(SizePropertyName);
				}
			}
		}

		/// <summary>
		/// True only for a real shape whose fill is not taken from the path. Circle with
		/// ColorIsPathColor false gives true; None, or ColorIsPathColor true, gives false.
		/// </summary>
		public bool CanEditColor {
			get {
				return HasShape && !ColorIsPathColor;
			}
		}
		public Media.Color Color {
			get {
				return _color;
			}
			set {
				if (_color != value) {
					_color = value;
					RaisePropertyChanged(ColorPropertyName);
				}
			}
		}
		public bool ColorIsPathColor {
			get {
				return _colorIsPathColor;
			}
			set {
				// The frame color does not depend on this flag, so only the fill-color state and
				// its command are refreshed.
				if (_colorIsPathColor != value) {
					_colorIsPathColor = value;
					RaisePropertyChanged(ColorIsPathColorPropertyName);
					RaisePropertyChanged(CanEditColorPropertyName);
					_editColorCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public bool CanEditFrameColor {
			get {
				return HasShape;
			}
		}
		public Media.Color FrameColor {
			get {
				return _frameColor;
			}
			set {
				if (_frameColor != value) {
					_frameColor = value;
					RaisePropertyChanged(FrameColorPropertyName);
				}
			}
		}

		public int FrameThickness {
			get {
				return _frameThickness;
			}
			set {
				if (_frameThickness != value) {
					_frameThickness = value;
					RaisePropertyChanged(FrameThicknessPropertyName);
				}
			}
		}

		public Media.Color PathColor {
			get {
				return _pathColor;
			}
			set {
				if (_pathColor != value) {
					_pathColor = value;
					RaisePropertyChanged(PathColorPropertyName);
				}
			}
		}

		public ICommand SubmitCommand {
			get {
				return _submitCommand;
			}
		}

		public bool CanSubmit {
			get { return _canSubmit; }
			set {
				if (_canSubmit != value) {
					_canSubmit = value;
					RaisePropertyChanged("CanSubmit");
				}
			}
		}

		public bool GetCanSubmit() {
			return CanSubmit;
		}

		/// <summary>
		/// The command already checks CanSubmit through GetCanSubmit, but a direct call is guarded
		/// here too.
		/// </summary>
		public void Submit() {
			if (CanSubmit) {
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new SubmitMessage());
			}
		}


		public ICommand EditColorCommand {
			get {
				return _editColorCommand;
			}
		}

		public bool GetCanEditColor() {
			return CanEditColor;
		}

		public void EditColor() {
			if (CanEditColor) {
				var msg = new GetColorMessage {
					Value = Color
				};
				// Send delivers the message to registered recipients before returning, and a
				// recipient fills in DidSubmit and Value. If no recipient answers, DidSubmit stays
				// false and Color is unchanged.
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msg);
				if (msg.DidSubmit) {
					Color = msg.Value;
				}
			}
		}


		public ICommand EditFrameColorCommand {
			get {
				return _editFrameColorCommand;
			}
		}

		public bool GetCanEditFrameColor() {
			return CanEditFrameColor;
		}

		public void EditFrameColor() {
			if (CanEditFrameColor) {
				var msg = new GetColorMessage {
					Value = FrameColor
				};
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(msg);
				if (msg.DidSubmit) {
					// This is the same round trip as EditColor, but for the frame. It is allowed
					// whenever a shape is chosen, even when the fill follows the path color.
					FrameColor = msg.Value;
				}
			}
		}
	}
}
