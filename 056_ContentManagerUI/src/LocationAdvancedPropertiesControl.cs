using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Channels;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
	/// <summary>
	/// A control for editing the advanced properties of a <see cref="Location"/> instance.
	/// </summary>
	public class LocationAdvancedPropertiesControl : EntityPropertiesControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button _fontsButton;
		private ScreenFlushPropertiesControl _screenFlushProperties;

		private readonly List<CustomFont> _fonts = new List<CustomFont>();
		/// <summary>
		/// Each entry pairs an ancestor level with that level's fonts. Read fills this list by
		/// walking up from the parent location.
		/// </summary>
		private readonly List<System.Tuple<ILevel, IList<CustomFont>>> _ancestorFonts = new List<System.Tuple<ILevel, IList<CustomFont>>>();

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="context">Identifies the player context.</param>
		public LocationAdvancedPropertiesControl (IPlayerContext context)
		{
			this.InitializeComponent ();
			// The context is assigned after InitializeComponent because the child control only
			// exists once the designer code has run.
			this.Context = context;
			this._screenFlushProperties.Context = context;

			this._screenFlushProperties.FitMinimalWidth ();
		}

		/// <summary>
		/// Gets a value indicating whether the state of the control is valid.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return this._screenFlushProperties.IsValid;
			}
		}

		/// <inheritdoc />
		public override void Read (object value, IDataProviderHelper provider)
		{
			base.Read (value, provider);

			var location = value as Location;
			if (location != null)
			{
				this._screenFlushProperties.Read (location, provider);

				// When the screen-flush panel is collapsed, the fonts button moves up by the
				// collapsed height so no gap is left.
				if (this._screenFlushProperties.Collapsed)
				{
					this._fontsButton.Top -= this._screenFlushProperties.CollapseHeight;
				}

				// The list is a readonly field, so it is refilled in place rather than replaced.
				var locationFonts = new List<CustomFont> (location.Fonts);
				this._fonts.Clear ();
				this._fonts.AddRange (locationFonts);

				// Only a parent that is a Location supplies inherited fonts; a location without
				// such a parent collects none.
				this._ancestorFonts.Clear ();
				if (location.Parent is Location parentLocation)
				{
					parentLocation.CollectAllFonts (this._ancestorFonts);
				}
			}

			// StateChanged is raised even when the value is not a Location.
			RaiseStateChanged ();
		}

		/// <inheritdoc />
		public override void Write (object value)
		{
			// Unlike Read, this is a hard cast, so a value that is not a Location throws.
			var editSubject = (Location) value;

			base.Write (value);

			// The location receives the control's own font list instance.
			editSubject.Fonts = this._fonts;

			this._screenFlushProperties.Write (editSubject);
		}

		/// <inheritdoc />
		public override void FocusFirstControl ()
		{
			this._screenFlushProperties.FocusFirstControl ();
		}

		private void FontsButton_Click (object sender, System.EventArgs e)
		{
			// The dialog is given the control's lists. Only an OK result copies dialog.Fonts back
			// into this control.
			using (var dialog = new ChannelFontsListDialog ()
            {
                Text = "Custom Fonts",
                Context = Context,
                Fonts = this._fonts,
				AncestorFonts = this._ancestorFonts,
            })
			{
				if (dialog.ShowDialog () == System.Windows.Forms.DialogResult.OK)
				{
					// The list is cleared and refilled in place; a cancelled dialog leaves the
					// previous fonts unchanged.
					this._fonts.Clear ();
					this._fonts.AddRange (dialog.Fonts);
				}
			}
		}

		private void ScreenFlushProperties_StateChanged (object sender, System.EventArgs e)
		{
			RaiseStateChanged ();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent ()
		{
			this._fontsButton = new System.Windows.Forms.Button();
			this._screenFlushProperties = new ScreenFlushPropertiesControl();
			this.SuspendLayout();
			// 
			// _fontsButton
			// 
			this._fontsButton.Location = new System.Drawing.Point(6, 164);
			this._fontsButton.Margin = new System.Windows.Forms.Padding(2);
			this._fontsButton.Name = "_fontsButton";
			this._fontsButton.Size = new System.Drawing.Size(69, 23);
			this._fontsButton.TabIndex = 1;
			this._fontsButton.Text = "&Fonts";
			this._fontsButton.UseVisualStyleBackColor = true;
			this._fontsButton.Click += new System.EventHandler(this.FontsButton_Click);
			// 
			// _screenFlushProperties
			// 
			this._screenFlushProperties.IsDefaultContent = false;
			this._screenFlushProperties.IsReadOnly = false;
			this._screenFlushProperties.Location = new System.Drawing.Point(6, 2);
			this._screenFlushProperties.Name = "_screenFlushProperties";
			this._screenFlushProperties.Size = new System.Drawing.Size(438, 157);
			this._screenFlushProperties.TabIndex = 0;
			this._screenFlushProperties.StateChanged += new System.EventHandler(this.ScreenFlushProperties_StateChanged);
			// 
			// LocationAdvancedPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._screenFlushProperties);
			this.Controls.Add(this._fontsButton);
			this.Name = "LocationAdvancedPropertiesControl";
			this.Size = new System.Drawing.Size(462, 194);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
