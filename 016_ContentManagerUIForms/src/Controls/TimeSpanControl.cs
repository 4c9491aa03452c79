using System;
using DesignerSerializationVisibility = System.ComponentModel.DesignerSerializationVisibility;
using Browsable = System.ComponentModel.BrowsableAttribute;
using Designer = System.ComponentModel.DesignerAttribute;
using DesignerSerializationVisibilityAttribute = System.ComponentModel.DesignerSerializationVisibilityAttribute;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;
using Infragistics.Win.UltraWinMaskedEdit;

namespace ContentManager.UI.Forms.Controls
{
    /// <summary>
    /// Wraps a masked edit box for entering a time span; the designer attribute adds a text
    /// baseline snap line so the box lines up with labels on forms.
    /// </summary>
    [Designer(typeof (TimeSpanControlDesigner))]
    public class TimeSpanControl : UserControl
    {
        /// <summary>
        /// Exposes the <see cref="UltraMaskedEdit" /> control that the <see cref="TimeSpanControl" /> relies on for its functionality.
        /// </summary>
        /// <remarks>Used to drive functionality of the TimeSpanControlDesigner at design-time to correctly paint a snap line for Label controls.</remarks>
        internal Control ValueControl
        {
            get { return _valueControl; }
        }

        /// <summary>
        /// The value has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnValueChanged(EventArgs e)
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        string _error;
        bool _includeDays;
        private System.ComponentModel.IContainer components;
        private UltraMaskedEdit _valueControl;

        #region Properties
        /// <summary>
        /// Gets a value indicating whether the value entered into the control is empty.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsEmpty
        {
            // Raw mode returns only the typed characters, so a box showing just prompts and
            // separators counts as empty.
            get { return string.IsNullOrEmpty(_valueControl.GetText(MaskMode.Raw)); }
        }

        /// <summary>
        /// Gets a value indicating whether the value entered into the control is a valid value.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            get
            {
                TimeSpan temp;
                // Reading this property also sets or clears Error, so Error only reflects the text
                // as it was at the last IsValid read.
                if (TimeSpan.TryParse(ValueAsText, out temp))
                {
                    _error = null;
                    return true;
                }

                _error = "Invalid time specified.";
                return false;
            }
        }

        /// <summary>
        /// Gets a value returning error information about the value entered into the control.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Error
        {
            get { return _error; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the days value is included in the TimeSpan.
        /// </summary>
        public bool IncludeDays
        {
            get { return _includeDays; }
            set
            {
                _includeDays = value;
                // The days mask has a single digit, so days can only be 0 to 9; for example,
                // "#.##:##:##" holds "3.04:05:06".
                _valueControl.InputMask = (value ? "#." : string.Empty) + "##:##:##";
            }
        }

        /// <summary>
        /// Gets the combined hours / minutes / seconds as a string.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ValueAsText
        {
            // The text includes the separators and any '?' prompt characters that are still
            // showing, so partly filled text fails TimeSpan parsing.
            get { return _valueControl.GetText(MaskMode.IncludeBoth); }
        }

        /// <summary>
        /// Gets or sets the combined hours / minutes / seconds value.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TimeSpan Value
        {
            get
            {
                TimeSpan result;
                // Unparseable or partly entered text gives TimeSpan.Zero instead of throwing; use
                // IsValid to tell a real zero from bad input.
                if (!TimeSpan.TryParse(ValueAsText, out result))
                {
                    result = TimeSpan.Zero;
                }

                return result;
            }
            set
            {
                // Up to 10 days.
                int days = Math.Max(0, Math.Min(9, value.Days));
                // Without IncludeDays the day part is dropped rather than folded into hours, so 1
                // day 2 hours is written as "02:00:00".
                _valueControl.Value = (IncludeDays ? days + "." : string.Empty) + value.Hours.ToString("d2") + ":" +
                                      value.Minutes.ToString("d2") + ":" + value.Seconds.ToString("d2");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="TimeSpanControl"/> is read only.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ReadOnly
        {
            get { return _valueControl.ReadOnly; }
            set { _valueControl.ReadOnly = value; }
        }
        #endregion

        #region Event Handlers
        void ValueControl_ValueChanged(object sender, EventArgs e)
        {
            OnValueChanged(EventArgs.Empty);
        }

        void ValueControl_MaskValidationError(object sender, MaskValidationErrorEventArgs e)
        {
            // Ignore the beep.
            e.Beep = false;
            // On a mask error the previous value is restored and focus is allowed to leave,
            // instead of holding the user in the box.
            e.Revert = true;
            e.RetainFocus = false;
        }
        #endregion

        public TimeSpanControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this._valueControl = new UltraMaskedEdit();
            this.SuspendLayout();
            // 
            // _valueControl
            // 
            this._valueControl.Dock = DockStyle.Fill;
            this._valueControl.EditAs = EditAsType.String;
            this._valueControl.InputMask = "##:##:##";
            this._valueControl.Location = new Point(0, 0);
            this._valueControl.MinValue = 0;
            this._valueControl.Name = "_valueControl";
            this._valueControl.PromptChar = '?';
            this._valueControl.Size = new Size(287, 20);
            this._valueControl.TabIndex = 0;
            this._valueControl.Text = "::";
            this._valueControl.MaskValidationError += new UltraMaskedEdit.MaskValidationErrorEventHandler(this.ValueControl_MaskValidationError);
            this._valueControl.ValueChanged += new EventHandler(this.ValueControl_ValueChanged);
            // 
            // TimeSpanControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._valueControl);
            this.Name = "TimeSpanControl";
            this.Size = new Size(287, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }

    /// <summary>
    /// Design-time only: supplies the extra baseline snap line for TimeSpanControl.
    /// </summary>
    internal class TimeSpanControlDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        public override System.Collections.IList SnapLines
        {
            get
            {
                System.Collections.IList snapLines = base.SnapLines;
                TimeSpanControl timeSpanControl = this.Control as TimeSpanControl;
                if (timeSpanControl != null)
                {
                    // Provide a snap line to align the text within the time span control with labels.
                    int verticalOffset = timeSpanControl.ValueControl.Bottom - 5;
                    // Adds to the base snap lines instead of replacing them, so the normal edge
                    // lines stay available.
                    snapLines.Add(new SnapLine(SnapLineType.Baseline, verticalOffset, SnapLinePriority.Medium));
                }

                return snapLines;
            }
        }
    }
}
