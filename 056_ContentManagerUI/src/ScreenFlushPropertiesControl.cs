/*
 * Edits a screen flush's duration, interval, recurrence and image URL, or shows the values
 * inherited from a parent entity instead. Read fills the editors from an IScreenFlushProperties,
 * finds the parent through ScreenFlushProperties.ParentScreenFlush, fills the grey inherit labels
 * from it, and sets _inheriting by comparing the entity with its effective screen flush. Write
 * then either clears all four properties or copies the editors back. The Override/Revert link
 * flips _inheriting, and SetInheritState swaps which set of controls is visible. Every editor
 * change and every toggle raises StateChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
	public partial class ScreenFlushPropertiesControl : EntityPropertiesControl
	{
		public ScreenFlushPropertiesControl()
		{
			this.InitializeComponent();
			// The image picker's extensions, file dialog filter and browse types are all taken
			// from ImageContent.
			_imageUrlPropertiesControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));
			_imageUrlPropertiesControl.FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof(ImageContent));
			_imageUrlPropertiesControl.BrowseContentTypes = new Type[] { typeof(ImageContent) };
		}

		public override IPlayerContext Context
		{
			get { return base.Context; }
			set
			{
				base.Context = value;
				// The image URL editor gets the same context that Read passes to
				// DynamicUrlDisplayString for the inherited URL.
				_imageUrlPropertiesControl.Context = value;
			}
		}

		public bool Collapsed { get; private set; }

		/// <summary>
		/// This is the height Read subtracts from the group box and the control when Collapsed is
		/// set.
		/// </summary>
		public int CollapseHeight => _inheritPanel.Height;

		public void FitMinimalWidth()
		{
			// Moves the four value labels and four editors 98 pixels left (for example, the
			// duration editor goes from x 196 to 98) and shrinks the control by 128 (98 + 30).
			int width = 98;
			_durationLabel.Left -= width;
			_intervalLabel.Left -= width;
			_recurrenceLabel.Left -= width;
			_imageUrlLabel.Left -= width;
			_durationControl.Left -= width;
			_intervalControl.Left -= width;
			_recurrenceControl.Left -= width;
			_imageUrlPropertiesControl.Left -= width;
			Width -= width + 30;
		}

		public override bool IsValid
		{
			get
			{
				// While inheriting, the editors are hidden and Write ignores them, so their
				// contents cannot make the control invalid.
				if (_inheriting == true)
					return true;
				else
				{
					// The checks short-circuit in this order, and all three share one tooltip, so
					// a passing duration check turns off a tooltip that the image check turned on.
					return IsImageUrlValid()
						&& IsDurationValid(_durationStaticLabel, _durationControl)
						&& IsDurationValid(_intervalStaticLabel, _intervalControl);
				}
			}
		}

		public override void FocusFirstControl()
		{
			_durationControl.Focus();
		}

		public override void Read(object value, IDataProviderHelper provider)
		{
			base.Read(value, provider);

			var screenFlush = (IScreenFlushProperties)value;

			_durationControl.Value = screenFlush.ScreenFlushDuration;
			_intervalControl.Value = screenFlush.ScreenFlushInterval;
			_imageUrlPropertiesControl.DynamicUrl = screenFlush.ScreenFlushImageUrl;
			// A null recurrence stays null; otherwise the control gets the result of Clone rather
			// than the entity's own object.
			Recurrence recurrence = (screenFlush.ScreenFlushRecurrence == null) ?
				  null : (Recurrence)screenFlush.ScreenFlushRecurrence.Clone();
			_recurrenceControl.Value = recurrence;

			IScreenFlushProperties inheritFrom = ScreenFlushProperties.ParentScreenFlush(screenFlush);

			// With no parent there is nothing to inherit from, so the inherit strip is hidden.
			Collapsed = (inheritFrom == null);

			_inheritPanel.Visible = (Collapsed == false);

			if (Collapsed == false)
			{
				_durationLabel.Text = inheritFrom.ScreenFlushDuration.ToString();
				_intervalLabel.Text = inheritFrom.ScreenFlushInterval.ToString();
				_recurrenceLabel.Text = inheritFrom.ScreenFlushRecurrence?.ToString();

				bool invalidUrlForContext;
				_imageUrlLabel.Text = DynamicUrlDisplayString.GetDisplayString(inheritFrom.ScreenFlushImageUrl, Context, out invalidUrlForContext);
				_parentLabel.Text = inheritFrom.Name;
				// A Company parent gets the network icon; any other parent gets the location icon.
				_parentIcon.Image = (inheritFrom is Company) ? Properties.Resources.cm_ico_16x16_network_gray : Properties.Resources.cm_ico_16x16_location_gray;
			}
			else
			{
				// With the designer sizes, the control goes from 181 to 150 (181 - 31).
				_screenFlushGroupBox.Height -= _inheritPanel.Height;
				Height -= _inheritPanel.Height;
			}

			// The `!=` here compares references, so the entity counts as inheriting whenever its
			// effective screen flush is a different object.
			_inheriting = (screenFlush != ScreenFlushProperties.EffectiveScreenFlush(screenFlush));

			SetInheritState();
		}

		public override void Write(object value)
		{
			var screenFlush = (IScreenFlushProperties)value;

			base.Write(value);

			if (_inheriting == true)
			{
				// When inheriting, zero spans and a null URL and recurrence are stored instead of
				// the hidden editors' values.
				screenFlush.ScreenFlushDuration = TimeSpan.Zero;
				screenFlush.ScreenFlushInterval = TimeSpan.Zero;
				screenFlush.ScreenFlushImageUrl = null;
				screenFlush.ScreenFlushRecurrence = null;
			}
			else
			{
				screenFlush.ScreenFlushDuration = _durationControl.Value;
				screenFlush.ScreenFlushInterval = _intervalControl.Value;

				DynamicUrl imageUrl = _imageUrlPropertiesControl.DynamicUrl;
				// The URL is written only if the editor or the entity has a non-empty URL, and an
				// empty one is stored as null. If both are empty, the entity's value is left
				// untouched.
				if (DynamicUrl.IsNullOrEmpty(imageUrl) == false || DynamicUrl.IsNullOrEmpty(screenFlush.ScreenFlushImageUrl) == false)
				{
					screenFlush.ScreenFlushImageUrl = (DynamicUrl.IsNullOrEmpty(imageUrl) == false) ? imageUrl : null;
				}

				screenFlush.ScreenFlushRecurrence = _recurrenceControl.Value;
			}
		}

		/// <summary>
		/// Each inherit label sits at the same spot as its editor, so exactly one of the two is
		/// visible for each row.
		/// </summary>
		private void SetInheritState()
		{
			if (_inheriting == true)
			{
				_directionLabel.Text = "From";
				_changeLinkLabel.Text = "Override";
				_changeLinkLabel.LinkColor = Color.FromArgb(0xFF, 0x4F, 0x8A, 0xC3);
			}
			else
			{
				_directionLabel.Text = "Overriding";
				_changeLinkLabel.Text = "Revert";
				_changeLinkLabel.LinkColor = Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
			}

			_durationLabel.Visible = _inheriting;
			_intervalLabel.Visible = _inheriting;
			_recurrenceLabel.Visible = _inheriting;
			_imageUrlLabel.Visible = _inheriting;

			_durationControl.Visible = (_inheriting == false);
			_intervalControl.Visible = (_inheriting == false);
			_recurrenceControl.Visible = (_inheriting == false);
			_imageUrlPropertiesControl.Visible = (_inheriting == false);
		}

		private bool IsDurationValid(Label durationLabel, TimeSpanControl durationControl)
		{
			bool valid = true;

			// An empty span counts as valid; only a non-empty span that fails the control's own
			// check shows its Error on that row's caption label.
			if (durationControl.IsEmpty == true || durationControl.IsValid == true)
			{
				_errorToolTip.Active = false;
			}
			else
			{
				valid = false;
				_errorToolTip.SetToolTip(durationLabel, durationControl.Error);
				_errorToolTip.Active = true;
			}

			return valid;
		}

		private bool IsImageUrlValid()
		{
			// Validity and the message are read separately, so a message can be shown while the
			// URL still counts as valid.
			bool valid = _imageUrlPropertiesControl.IsValid;

			string errorMessage = _imageUrlPropertiesControl.ErrorMessage;
			if (string.IsNullOrEmpty(errorMessage) == true)
			{
				_errorToolTip.Active = false;
				_errorToolTip.SetToolTip(_imageUrlStaticLabel, string.Empty);
			}
			else
			{
				_errorToolTip.Active = true;
				_errorToolTip.SetToolTip(_imageUrlStaticLabel, errorMessage);
			}

			return valid;
		}

		private void ImageUrlPropertiesControl_ValueChanged(object sender, EventArgs e)
		{
			RaiseStateChanged();
		}

		private void ImageUrlPropertiesControl_UrlSelected(object sender, EventArgs e)
		{
			RaiseStateChanged();
		}

		private void DurationControl_ValueChanged(object sender, EventArgs e)
		{
			RaiseStateChanged();
		}

		private void RecurrenceControl_ValueChanged(object sender, EventArgs e)
		{
			RaiseStateChanged();
		}

		private void ChangeLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Toggling changes only what is displayed and what Write will store; the entity is not
			// changed until Write is called.
			_inheriting = !_inheriting;
			SetInheritState();
			RaiseStateChanged();
		}
	}
}
