/*
 * A modal WinForms dialog that edits one entity through stacked property controls on a General
 * tab, extra named tabs and an optional Security tab. The static EditEntity builds the form and
 * adds tabs chosen by the entity's runtime type. It then has every control Read the entity and
 * shows the dialog. Only on OK does it have every control Write back and save the access control
 * list. Two ordered lists hold the controls, and the form's client size is regrown from them each
 * time a control is added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.PropertyControls;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ContentManager.UI.Subjects;

namespace ContentManager.UI
{
	public class EntityPropertiesForm : Form
	{
		public EntityPropertiesForm()
		{
			InitializeComponent();
		}

		protected internal Button OkButton
		{
			get { return _okButton; }
		}

		protected internal Button CancelButtonEpf
		{
			get { return _cancelButton; }
		}

		public FormatTemplateRegion TemplateRegion { get; set; }
		public Content Content { get; set; }
		/// <summary>
		/// Applies every control's current values to a clone of Content, so the preview shows
		/// unsaved edits while Content stays untouched. Content must be set first.
		/// </summary>
		public Content PreviewContent
		{
			get
			{
				var content = Content.Clone() as Content;
				foreach (var control in AllPropertiesControls)
				{
					control.Write(content);
				}
				return content;
			}
		}
		public ScheduledContent ScheduledContent { get; set; }

		private readonly List<EntityPropertiesControl> _generalPropertiesControls = new List<EntityPropertiesControl>();
		private readonly List<EntityPropertiesControl> _advancedPropertiesControls = new List<EntityPropertiesControl>();

		/// <summary>
		/// Builds a new list on each call with general controls first, then advanced ones. This
		/// order is the order of Read and Write in EditEntity.
		/// </summary>
		public List<EntityPropertiesControl> AllPropertiesControls
		{
			get
			{
				var result = new List<EntityPropertiesControl>(_generalPropertiesControls.Count + _advancedPropertiesControls.Count);
				result.AddRange(_generalPropertiesControls);
				result.AddRange(_advancedPropertiesControls);
				return result;
			}
		}

		/// <summary>
		/// Returns the first control in AllPropertiesControls order that is an instance of t or a
		/// subtype, or null when none matches.
		/// </summary>
		public EntityPropertiesControl FindPropertiesControl(Type t)
		{
			return AllPropertiesControls.Find(t.IsInstanceOfType);
		}

		private EntityPropertiesMediator _mediator;
		public EntityPropertiesMediator Mediator
		{
			get { return _mediator; }
			// Hands the mediator a back-reference to this form, so value must not be null.
			set
			{
				_mediator = value;
				_mediator.Owner = this;
			}
		}

		/// <summary>
		/// Four 12-unit pads above the content, and one pad plus the OK button height below it. At
		/// 100% scaling, content 200 with a 23-pixel button gives 12+12+200+12+12+23+12 = 283.
		/// </summary>
		private int PaddedHeight(int value)
		{
			// RHS: padding 6 horizontal, 6 to edge of window
			// LHS: padding 6 horizontal, 12 to edge of window
			// Bottom: padding 12 top, 12 bottom
			var guiPad = LogicalToDeviceUnits(12);
			return guiPad + guiPad + value + guiPad + guiPad + _okButton.Height + guiPad;
		}

		/// <summary>
		/// A fixed 36 pixels with no DPI scaling, unlike PaddedHeight. For example, 312 gives 348.
		/// </summary>
		private static int PaddedWidth(int value)
		{
			// RHS: padding 6 horizontal, 6 to edge of window
			// LHS: padding 6 horizontal, 12 to edge of window
			// plus 6 on the right from the left tab side
			return 24 + value + 12;
		}

		private void SetClientSize(Size value)
		{
			var paddedWidth = PaddedWidth(value.Width);
			var paddedHeight = PaddedHeight(value.Height);
			ClientSize = new Size(paddedWidth, paddedHeight);
		}

		/// <summary>
		/// Width is the widest control and height is the lowest Bottom across all tabs. Height is
		/// raised to the ACL editor's preferred height when the security tab shows, then padded by
		/// 6 units on left, right and bottom. Example at 100%: widths 280 and 300 with bottoms 150
		/// and 210 give (312, 216) before SetClientSize. With no controls the size is left alone.
		/// </summary>
		private void CalculateSize()
		{
			var pc = AllPropertiesControls;
			if (pc.Count > 0)
			{
				var pad = LogicalToDeviceUnits(6);

				int width = 0, height = 0;

				foreach (EntityPropertiesControl epc in pc)
				{
					if (epc.Width > width)
					{
						width = epc.Width;
					}
					if (epc.Bottom > height)
					{
						height = epc.Bottom;
					}
				}

				if (SecurityTabPageVisible && _acle != null)
				{
					var h = _acle.PreferredHeight;
					if (h > height)
						height = h;
				}

				var value = new Size(pad + width + pad, height + pad);

				SetClientSize(value);
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Once displayed, set focus to first valid control
			if (_generalPropertiesControls.Count > 0)
			{
				// Focus goes to the first general control only after the form is displayed.
				_generalPropertiesControls[0].FocusFirstControl();
			}
		}

		/// <summary>
		/// Takes the first non-empty source name from the general controls in order. A URL control
		/// contributes its Path when the mediator's context says the URL is a file, and a file
		/// control contributes its FileName. That name, without extension and with underscores
		/// turned into spaces (e.g. "spring_sale.mp4" becomes "spring sale"), fills only content
		/// controls whose name is still empty. Mediator must be set when a URL control is present.
		/// </summary>
		public virtual void SetContentNameFromFileName()
		{
			// Set content name from the source file name
			string sourceFileName = null;

			foreach (var epc in _generalPropertiesControls)
			{
				var upc = epc as UrlBasedPropertiesControl;
				if (upc != null) // media content
				{
					if (upc.DynamicUrl.IsFile(Mediator.Context))
					{
						sourceFileName = upc.DynamicUrl.Path;
					}
				}
				else
				{
					var fpc = epc as FileBasedPropertiesControl;
					if (fpc != null)
					{
						sourceFileName = fpc.FileName;
					}
				}
				if (!string.IsNullOrEmpty(sourceFileName)) break;
			}

			if (!string.IsNullOrEmpty(sourceFileName))
			{
				var target = System.IO.Path.GetFileNameWithoutExtension(sourceFileName);
				target = target.Replace('_', ' ');
				foreach (var epc in _generalPropertiesControls)
				{
					var cpc = epc as ContentPropertiesControl;
					if (cpc != null)
					{
						if (string.IsNullOrEmpty(cpc.ContentName))
						{
							cpc.ContentName = target;
						}
					}
				}
			}
		}

		/// <summary>
		/// Null controls and controls already in the list are ignored. Otherwise the control is
		/// stacked 3 pixels below the last child of its page, or at top 6 on an empty page.
		/// </summary>
		private void AddPropertiesControl(EntityPropertiesControl epc, ICollection<EntityPropertiesControl> propControls, Control tabPage)
		{
			if (epc != null && !propControls.Contains(epc))
			{
				propControls.Add(epc);
				SuspendLayout();

				if (tabPage.Controls.Count == 0)
				{
					epc.Top = 6;
				}
				else
				{
					var controls = tabPage.Controls;
					epc.Top = controls[controls.Count - 1].Bottom + 3;
				}
				epc.Left = 6;
				// TabIndex is the 1-based position in the whole list, so controls on different
				// advanced pages share one numbering.
				epc.TabIndex = propControls.Count;
				// Controls added while no mediator is set are not registered with it.
				_mediator?.RegisterPropertiesControl(epc);
				// Runs after the list gains the control and its Top is set, so the new control's
				// Bottom already counts toward the size.
				CalculateSize();
				tabPage.Controls.Add(epc);
				ResumeLayout(true);
			}
		}

		public void AddGeneralPropertiesControl(EntityPropertiesControl epc)
		{
			AddPropertiesControl(epc, _generalPropertiesControls, generalTabPage);
		}

		/// <summary>
		/// Pages are matched by exact Text, so controls given the same pageText share one page.
		/// </summary>
		public void AddAdvancedPropertiesControl(EntityPropertiesControl epc, string pageText, int? newTabIndex = null)
		{
			TabPage advancedTabPage = null;
			foreach (TabPage tabPage in tabControl1.Controls)
			{
				if (tabPage.Text == pageText)
				{
					advancedTabPage = tabPage;
					break;
				}
			}
			if (advancedTabPage == null)
			{
				advancedTabPage = new TabPage();
				// Only indexes strictly between 0 and TabCount insert; anything else appends. This
				// means index 0 can never push General aside.
				if (newTabIndex.HasValue && newTabIndex.Value > 0 && newTabIndex.Value < tabControl1.TabCount)
				{
					// Forces the native tab control handle to exist so Insert places the page at
					// the requested position.
					_ = tabControl1.Handle;
					tabControl1.TabPages.Insert(newTabIndex.Value, advancedTabPage);
				}
				else
				{
					tabControl1.Controls.Add(advancedTabPage);
				}
				advancedTabPage.Location = generalTabPage.Location;
				// The suffix counts advanced controls, not pages. After two advanced controls, a
				// new page is named advancedTabPage3.
				advancedTabPage.Name = "advancedTabPage" + (_advancedPropertiesControls.Count + 1);
				advancedTabPage.Padding = generalTabPage.Padding;
				advancedTabPage.Size = generalTabPage.Size;
				advancedTabPage.Text = pageText;
				advancedTabPage.UseVisualStyleBackColor = true;
			}
			AddPropertiesControl(epc, _advancedPropertiesControls, advancedTabPage);
		}
		/// <summary>
		/// Showing appends the Security page at the end. Hiding only removes it from the tab
		/// control while the field keeps it, so it can be shown again.
		/// </summary>
		public bool SecurityTabPageVisible
		{
			get { return tabControl1.TabPages.Contains(securityTabPage); }
			set
			{
				if (value)
				{
					if (!tabControl1.TabPages.Contains(securityTabPage))
						tabControl1.TabPages.Add(securityTabPage);
				}
				else
				{
					tabControl1.TabPages.Remove(securityTabPage);
				}
			}
		}


		private AccessControlListEditor _acle;

		/// <summary>
		/// An editor is created only when the level has operations. The window then grows in height
		/// only, to fit the editor's padded preferred height. The tab's visibility follows whether
		/// an editor exists.
		/// </summary>
		public void ReadAccessControlList(AccessControlList acl, ExternallyReferencedLevel level, IPlayerContext context)
		{
			var operations = OperationDescriptor.OperationsForEntity(level);
			if (operations.Length > 0)
			{
				_acle = new AccessControlListEditor(context)
				{
					Name = "_aclEditor",
					AvailableOperations = operations,
					AccessControlList = acl,
					InheritedAccessControlList = PermissionsManager.EffectiveInheritedAccessControlList(level, context.DataHelper),
					Dock = DockStyle.Fill
				};
				securityTabPage.Controls.Add(_acle);
				var height = PaddedHeight(_acle.PreferredHeight);
				if (height > ClientSize.Height)
				{
					ClientSize = new Size(ClientSize.Width, height);
				}
			}
			else
			{
				_acle = null;
			}

			SecurityTabPageVisible = (_acle != null);
		}

		/// <summary>
		/// Does nothing unless ReadAccessControlList created an editor; otherwise it saves the list
		/// the editor now holds.
		/// </summary>
		public void WriteAccessControlList(ExternallyReferencedLevel level, IDataProviderHelper provider)
		{
			if (_acle != null)
			{
				provider.SetAclForEntity(level, _acle.AccessControlList);
			}
		}

		public static bool CanEditEntity(ILevel entity)
		{
			return EntityPropertiesControlFactory.CanCreate(entity);
		}

		private const string AdvancedTabName = "Advanced";
		private const string ActivationTabName = "Activation";
		private const string ConnectionTabName = "Connection Properties";

		/// <summary>
		/// Returns true only when the user pressed OK and values were written back. A null provider
		/// throws before anything is built.
		/// </summary>
		public static bool EditEntity(ILevel entity, IDataProviderHelper provider, AccessControlList acl)
		{
			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			var workflow = provider.Settings.WorkflowEnabled;
			var context = PlayerContext.FromEntity(entity, provider);

			using (var epf = new EntityPropertiesForm())
			{
				var epc = EntityPropertiesControlFactory.New(entity, context, MainFormControllerHost.HostedController?.ClientFactory);
				epf.AddGeneralPropertiesControl(epc);
				epf.Mediator = EntityPropertiesMediatorFactory.New(entity, context);
				// The first matching case wins, so an entity matching several patterns gets only
				// the earliest case's tabs. The workflow control needs workflow enabled, an
				// administrator, and no earlier case matching.
				switch (entity)
				{
					case Company _:
					{
						var cpc = new CompanyConnectionPropertiesControl { Width = epc.Width };
						epf.AddAdvancedPropertiesControl(cpc, ConnectionTabName);
						var apc = new LocationAdvancedPropertiesControl(context) { Width = epc.Width };
						epf.AddAdvancedPropertiesControl(apc, AdvancedTabName);
						break;
					}
					case CloudApp _:
						// Cloud app types get only a new title and no extra tabs.
						epf.Text = "Cloud Appmaker Properties";
						break;
					case Machine machine:
					{
						if (!machine.IsCloudApp)
						{
							var mpc = new MachineConnectionPropertiesControl { Width = epc.Width };
							epf.AddAdvancedPropertiesControl(mpc, ConnectionTabName);
							var apc = new MachineAdvancedPropertiesControl(context) { Width = epc.Width };
							epf.AddAdvancedPropertiesControl(apc, AdvancedTabName);
						}
						else
						{
							epf.Text = "Cloud App Properties";
						}
						break;
					}
					case Channel _:
					{
						var cpc = new ChannelConnectionPropertiesControl { Width = epc.Width };
						epf.AddAdvancedPropertiesControl(cpc, ConnectionTabName);
						var apc = new ChannelActivationControl { Width = epc.Width, Context = context };
						epf.AddAdvancedPropertiesControl(apc, ActivationTabName);
						break;
					}
					case Location _:
					{
						var lpc = new LocationConnectionPropertiesControl { Width = epc.Width };
						epf.AddAdvancedPropertiesControl(lpc, ConnectionTabName);
						var apc = new LocationAdvancedPropertiesControl(context) { Width = epc.Width };
						epf.AddAdvancedPropertiesControl(apc, AdvancedTabName);
						break;
					}
					case IWorkflowConfigurationSource _ when workflow && provider.IsAdministrator:
					{
						var wfpc = new WorkflowConfigurationControl(context) { Width = epc.Width };
						// This control goes on the General tab, stacked below the main control.
						epf.AddGeneralPropertiesControl(wfpc);
						break;
					}
				}

				// The same three conditions are checked again before writing, so the ACL is saved
				// only when it was loaded.
				if (context.DataHelper.IsAdministrator && acl != null && entity is ExternallyReferencedLevel erl)
				{
					epf.ReadAccessControlList(acl, erl, context);
				}
				else
				{
					epf.SecurityTabPageVisible = false;
				}
				
				// Reading happens after every control is added, so each one shows the entity's
				// current values when the dialog opens.
				foreach (var pc in epf.AllPropertiesControls)
				{
					pc.Read(entity, provider);
				}
				epf.ShowDialog();
				// Cancel, Escape or closing the window give a result other than OK, so nothing is
				// written.
				var writeBackValues = Equals(epf.DialogResult, DialogResult.OK);
				if (writeBackValues)
				{
					foreach (var pc in epf.AllPropertiesControls)
					{
						pc.Write(entity);
					}
					if (context.DataHelper.IsAdministrator && acl != null && entity is ExternallyReferencedLevel writeLevel)
					{
						epf.WriteAccessControlList(writeLevel, provider);
					}
				}
				return writeBackValues;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private Button _cancelButton;
		private Button _okButton;
		private TabControl tabControl1;
		private TabPage generalTabPage;
		private TabPage securityTabPage;

		/// <summary>
		/// Fixed designer sizes here are overwritten by SetClientSize as controls are added.
		/// AcceptButton and CancelButton map Enter and Escape to OK and Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(EntityPropertiesForm));
			this._cancelButton = new Button();
			this._okButton = new Button();
			this.tabControl1 = new TabControl();
			this.generalTabPage = new TabPage();
			this.securityTabPage = new TabPage();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			//
			// _cancelButton
			//
			this._cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this._cancelButton.DialogResult = DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(232, 238);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(75, 23);
			this._cancelButton.TabIndex = 2;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			//
			// _okButton
			//
			this._okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this._okButton.DialogResult = DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(151, 238);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(75, 23);
			this._okButton.TabIndex = 1;
			this._okButton.Text = "OK";
			this._okButton.UseVisualStyleBackColor = true;
			//
			// tabControl1
			//
			this.tabControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
									| AnchorStyles.Left)
									| AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.generalTabPage);
			this.tabControl1.Controls.Add(this.securityTabPage);
			this.tabControl1.Location = new System.Drawing.Point(9, 10);
			this.tabControl1.Margin = new Padding(2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(298, 223);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.TabStop = false;
			//
			// generalTabPage
			//
			this.generalTabPage.Location = new System.Drawing.Point(4, 22);
			this.generalTabPage.Margin = new Padding(2);
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.Padding = new Padding(2);
			this.generalTabPage.Size = new System.Drawing.Size(290, 197);
			this.generalTabPage.TabIndex = 0;
			this.generalTabPage.Text = "General";
			this.generalTabPage.UseVisualStyleBackColor = true;
			//
			// securityTabPage
			//
			this.securityTabPage.Location = new System.Drawing.Point(4, 22);
			this.securityTabPage.Margin = new Padding(2);
			this.securityTabPage.Name = "securityTabPage";
			this.securityTabPage.Padding = new Padding(2);
			this.securityTabPage.Size = new System.Drawing.Size(290, 197);
			this.securityTabPage.TabIndex = 2;
			this.securityTabPage.Text = "Security";
			this.securityTabPage.UseVisualStyleBackColor = true;
			//
			// EntityPropertiesForm
			//
			this.AcceptButton = this._okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this._cancelButton;
			this.ClientSize = new System.Drawing.Size(319, 273);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ContentManager.UI.Properties.Resources.ContentManagerClient;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EntityPropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Properties";
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
