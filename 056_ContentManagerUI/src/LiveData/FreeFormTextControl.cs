using System.ComponentModel;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

namespace ContentManager.UI.LiveData
{
    /// <summary>
    /// Represents a freeform text item editor.
    /// </summary>
    public class FreeFormTextControl : FreeFormItemControl
    {
        private System.ComponentModel.IContainer components;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FreeFormTextControl class with the specified download context.
        /// </summary>
        /// <param name="context">The download context.</param>
        public FreeFormTextControl(IPlayerContext context)
            : base(context)
        {
            InitializeComponent();
        }


        /// <summary>
        /// Initializes a new instance of the FreeFormTextControl class.
        /// </summary>
        public FreeFormTextControl()
            : this(null)
        {
        }

        #endregion

        #region FreeFormTextControl Implementation

        /// <summary>
        /// Initializes this control with the values contained in the specified <see cref="FreeFormItemData"/> instance.
        /// </summary>
        /// <param name="value">The <see cref="FreeFormTextData"/> instance that contains the initialization values.</param>
        protected override void AssignFromItemData(FreeFormItemData value)
        {
            // The base fills the shared fields first; Text is applied only when the data is really
            // text data. Other data types leave Text unchanged.
            base.AssignFromItemData(value);

            // Any FreeFormItemData is accepted, so a non-text item initialises position and
            // formatting but not Text.
            FreeFormTextData itemData = value as FreeFormTextData;
            if (itemData != null)
            {
                this.Text = itemData.Text;
            }
        }

        /// <summary>
        /// Sets the properties contained in the specified <see cref="FreeFormItemData"/> instance with the values contained in this control.
        /// </summary>
        /// <param name="value">The <see cref="FreeFormTextData"/> instance to update.</param>
        protected override void AssignToItemData(FreeFormItemData value)
        {
            // Shared fields are written first. Text is written only into FreeFormTextData; for any
            // other type it is dropped.
            base.AssignToItemData(value);

            FreeFormTextData itemData = value as FreeFormTextData;
            if (itemData != null)
            {
                itemData.Text = this.Text;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a <see cref="FreeFormTextData"/> instance that represents the data contained in this control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override FreeFormItemData ItemData
        {
            // A new FreeFormTextData is built on every read, so changes to the returned object do
            // not reach the control. The property is read-only on this type; setting goes through
            // the base accessor.
            get
            {
                // Create the derived type explicitly for this base type to use to set base and derived properties.
                FreeFormTextData data = new FreeFormTextData();
                AssignToItemData(data);

                return data;
            }
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreeFormTextControl));
            this.SuspendLayout();
            // 
            // FreeFormTextControl
            // 
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FreeFormTextControl";
            this.Size = new System.Drawing.Size(169, 147);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
