/*
 * Edits how a wayfinding point is drawn: shape, size, fill color, frame color and thickness, plus
 * a path color and a flag that ties the fill to it. Shape and ColorIsPathColor decide which color
 * edits are allowed, so their setters notify the dependent flags and re-query the edit commands.
 * Color editing works by sending a GetColorMessage and reading the reply. Submission sends a
 * SubmitMessage, and ToPointAppearance converts the current values into the data model.
 */
using System.Collections.Generic;
using ContentManager.DataModel.Wayfinding;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using System.Windows.Media;
using System;

namespace ContentManager.UI.ViewModels.Wayfinding
{
	public class PointAppearanceViewModel : MvvmViewModelBase
	{
		public PointAppearanceViewModel()
		{
			_submitCommand = new RelayCommand(Submit, GetCanSubmit);
			_editColorCommand = new RelayCommand(EditColor, GetCanEditColor);
			_editFrameColorCommand = new RelayCommand(EditFrameColor, GetCanEditFrameColor);
		}


		#region Title

		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value, "Title"); }
		}
		private string _title = "Point Appearance";

		#endregion Title


		#region Shape

		public IEnumerable<MarkerShape> AllShapes
		{
			get { return _allShapes; }
		}
		/// <summary>
		/// A fixed list of choices in the order None, Circle, Square.
		/// </summary>
		private readonly MarkerShape[] _allShapes = new MarkerShape[] { MarkerShape.None, MarkerShape.Circle, MarkerShape.Square };

		public bool HasShape
		{
			get { return ContentManager.DataModel.Wayfinding.MarkerShape.None != Shape; }
		}

		public MarkerShape Shape
		{
			get { return this._shape; }
			set
			{
				// CanEditColor, CanEditFrameColor and HasShape are computed from Shape, so they
				// are announced here; without this the UI would keep stale enablement.
				if (SetProperty(ref _shape, value, ShapePropertyName))
				{
					OnPropertyChanged("CanEditColor");
					OnPropertyChanged("CanEditFrameColor");
					OnPropertyChanged("HasShape");
					_editColorCommand.NotifyCanExecuteChanged();
					_editFrameColorCommand.NotifyCanExecuteChanged();
				}
			}
		}
		public const string ShapePropertyName = "Shape";
		private ContentManager.DataModel.Wayfinding.MarkerShape _shape;

		#endregion Shape


		#region Size

		public int Size
		{
			get { return this._size; }
			set { SetProperty(ref _size, value, SizePropertyName); }
		}
		public const string SizePropertyName = "Size";
		private int _size;

		#endregion Size


		#region Color

		public bool CanEditColor
		{
			// Example: a Circle with ColorIsPathColor true cannot edit its fill but can edit its
			// frame. With Shape None, neither can be edited.
			get { return HasShape && !ColorIsPathColor; }
		}

		public Color Color
		{
			get { return _color; }
			set { SetProperty(ref _color, value, ColorPropertyName); }
		}
		private Color _color = Colors.CornflowerBlue;
		public const string ColorPropertyName = "Color";

		#region ColorIsPathColor
		public bool ColorIsPathColor
		{
			get { return _colorIsPathColor; }
			set
			{
				// Only CanEditColor depends on this flag, so only that flag and its command are
				// refreshed.
				if (SetProperty(ref _colorIsPathColor, value, ColorIsPathColorPropertyName))
				{
					OnPropertyChanged("CanEditColor");
					_editColorCommand.NotifyCanExecuteChanged();
				}
			}
		}
		public const string ColorIsPathColorPropertyName = "ColorIsPathColor";
		private bool _colorIsPathColor;
		#endregion ColorIsPathColor

		#endregion Color


		#region Frame Color

		public bool CanEditFrameColor
		{
			get { return HasShape; }
		}

		public Color FrameColor
		{
			get { return _frameColor; }
			set { SetProperty(ref _frameColor, value, FrameColorPropertyName); }
		}
		private Color _frameColor = Colors.Black;
		public const string FrameColorPropertyName = "FrameColor";

		public int FrameThickness
		{
			get { return _frameThickness; }
			set { SetProperty(ref _frameThickness, value, FrameThicknessPropertyName); }
		}
		private int _frameThickness;
		public const string FrameThicknessPropertyName = "FrameThickness";

		#endregion Frame Color

		#region Path Color

		public Color PathColor
		{
			get { return _pathColor; }
			set { SetProperty(ref _pathColor, value, PathColorPropertyName); }
		}
		public const string PathColorPropertyName = "PathColor";
		private Color _pathColor = Colors.Black;

		#endregion Path Color


		#region Submit command

		public RelayCommand SubmitCommand
		{
			get { return _submitCommand; }
		}
		private readonly RelayCommand _submitCommand;

		public bool CanSubmit
		{
			get { return _canSubmit; }
			// Lets the owner block submission; a real change re-queries SubmitCommand.
			set
			{
				if (SetProperty(ref _canSubmit, value, "CanSubmit"))
					_submitCommand.NotifyCanExecuteChanged();
			}
		}
		private bool _canSubmit = true;

		public bool GetCanSubmit()
		{
			return CanSubmit;
		}

		public void Submit()
		{
			// Checked again because Submit is public and can be called without going through the
			// command.
			if (CanSubmit)
				Messenger.Send(new SubmitMessage(), MessengerId);
		}

		public class SubmitMessage
		{
		}

		#endregion Submit command


		#region Edit color command

		public RelayCommand EditColorCommand
		{
			get { return _editColorCommand; }
		}
		private readonly RelayCommand _editColorCommand;


		public bool GetCanEditColor()
		{
			return CanEditColor;
		}

		public void EditColor()
		{
			if (CanEditColor)
			{
				var message = new GetColorMessage { Value = Color };

				// The reply is read right after Send, so a handler must fill in Value and
				// DidSubmit before Send returns. If DidSubmit stays false, the color is kept.
				Messenger.Send(message, MessengerId);

				if (message.DidSubmit)
				{
					Color = message.Value;
				}
			}
		}

		/// <summary>
		/// Sent with the current color. A handler overwrites Value with the chosen color and sets
		/// DidSubmit to accept it.
		/// </summary>
		public class GetColorMessage
		{
			public Color Value { get; set; }

			public bool DidSubmit { get; set; }
		}
		#endregion Edit color command


		#region Edit frame color command

		public RelayCommand EditFrameColorCommand
		{
			get { return _editFrameColorCommand; }
		}
		private readonly RelayCommand _editFrameColorCommand;

		public bool GetCanEditFrameColor()
		{
			return CanEditFrameColor;
		}

		public void EditFrameColor()
		{
			if (CanEditFrameColor)
			{
				// The same round trip as EditColor, applied to FrameColor.
				var message = new GetColorMessage { Value = FrameColor };

				Messenger.Send(message, MessengerId);

				if (message.DidSubmit)
				{
					FrameColor = message.Value;
				}
			}
		}

		#endregion Edit frame color command


		public PointAppearance ToPointAppearance()
		{
			// Colors are converted with ColorUtil.Convert, while Shape, Size, ColorIsPathColor and
			// FrameThickness are copied as they are.
			return new PointAppearance
			{
				Shape = Shape,
				Size = Size,
				Color = ColorUtil.Convert(Color),
                ColorIsPathColor = ColorIsPathColor,
                FrameColor = ColorUtil.Convert(FrameColor),
				FrameThickness = FrameThickness
			};
		}
	}
}
