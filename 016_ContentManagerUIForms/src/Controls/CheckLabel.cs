/*
 * A label that works as a toggle: each click flips Checked, which swaps the label between
 * black-on-white and white-on-grey colors and raises CheckedChanged. AutoSize, BackColor,
 * ForeColor and Padding are redeclared so the designer's default-value and serialization hooks
 * apply to them. Because the colors follow Checked, a color is serialized only when it differs
 * from the one the current Checked state would give.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Padding = System.Windows.Forms.Padding;
using Label = System.Windows.Forms.Label;

namespace ContentManager.UI.Forms.Controls {
    public class CheckLabel : Label {
        private static readonly Color DefaultBackColor = Color.White;
        private static readonly Color DefaultForeColor = Color.Black;

        private static readonly Color CheckBackColor = Color.FromArgb(155, 155, 155);

        private static readonly Color CheckForeColor = Color.White;
        private static readonly Padding DefaultPadding = new Padding(3);

        private const bool DefaultAutoSize = true;

        private bool _checked;

        public CheckLabel() {
            AutoSize = true;
            BackColor = DefaultBackColor;
            ForeColor = DefaultForeColor;
            Padding = DefaultPadding;
        }

        public event EventHandler CheckedChanged;

        protected virtual void OnCheckedChanged(EventArgs e) {
            CheckedChanged?.Invoke(this, e);
        }

        [DefaultValue(false)]
        public bool Checked {
            get {
                return _checked;
            }
            set {
                // Only a real change recolors the label and raises the event, so setting Checked
                // to its current value does nothing.
                if (value != _checked) {
                    _checked = value;
                    BackColor = _checked ? CheckBackColor : DefaultBackColor;
                    ForeColor = _checked ? CheckForeColor : DefaultForeColor;
                    OnCheckedChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Redeclared so that DefaultValue(true) matches the constructor, letting the designer
        /// treat an auto-sizing label as unchanged.
        /// </summary>
        [DefaultValue(true)]
        public new bool AutoSize {
            get {
                return base.AutoSize;
            }
            set {
                base.AutoSize = value;
            }
        }

        public new Color BackColor {
            get {
                return base.BackColor;
            }
            set {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// Found by the designer through reflection by name. For example, a checked label with the
        /// grey background returns false, while a checked label recolored to red returns true.
        /// </summary>
        private bool ShouldSerializeBackColor() {
            return !(Checked ? CheckBackColor : DefaultBackColor).Equals(BackColor);
        }

        public override void ResetBackColor() {
            BackColor = DefaultBackColor;
        }

        public new Color ForeColor {
            get {
                return base.ForeColor;
            }
            set {
                base.ForeColor = value;
            }
        }

        private bool ShouldSerializeForeColor() {
            return !(Checked ? CheckForeColor : DefaultForeColor).Equals(ForeColor);
        }

        public override void ResetForeColor() {
            ForeColor = DefaultForeColor;
        }

        public new Padding Padding {
            get {
                return base.Padding;
            }
            set {
                base.Padding = value;
            }
        }

        private void ResetPadding() {
            Padding = DefaultPadding;
        }

        /// <summary>
        /// Checked is flipped before base.OnClick raises Click, so Click handlers see the new state
        /// and CheckedChanged has already fired.
        /// </summary>
        protected override void OnClick(EventArgs e) {
            Checked = !Checked;
            base.OnClick(e);
        }
    }
}
