/*
 * Gathers an X and Y scale factor and translation in four text boxes and exposes them as float
 * properties. Each box filters key presses through UiUtil.RealOnlyTextBoxKeyPress, and every text
 * change re-runs CheckOkButton, so the OK button follows whether all four texts currently parse.
 * The boxes start at "1.0" for scale and "0.0" for translation.
 */
using ContentManager.UI.Utilities;
using ContentManager.Util;
using System;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
    public partial class TransformCoordinatesDialog : Form
    {
        public TransformCoordinatesDialog()
        {
            InitializeComponent();
        }

        private void translationTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            UiUtil.RealOnlyTextBoxKeyPress(sender, e);
        }

        private void scaleFactorTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            UiUtil.RealOnlyTextBoxKeyPress(sender, e);
        }

        private void scaleFactorTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }
        private void translationTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        /// <summary>
        /// OK is enabled only when all four texts parse; with scale "1.0" and an empty translation
        /// box it is disabled. The parsed values are thrown away here.
        /// </summary>
        private void CheckOkButton()
        {
            okButton.Enabled = I18n.TryParseFloat(xScaleFactorTextBox.Text, out _)
                && I18n.TryParseFloat(xTranslationTextBox.Text, out _)
                && I18n.TryParseFloat(yScaleFactorTextBox.Text, out _)
                && I18n.TryParseFloat(yTranslationTextBox.Text, out _);
        }

        /// <summary>
        /// Each getter parses the box text on every read instead of keeping a stored number. Each
        /// setter writes value.ToString() into the box, which fires TextChanged when the text
        /// differs and so re-checks OK.
        /// </summary>
        public float XScaleFactor
        {
            get { return I18n.ParseFloat(xScaleFactorTextBox.Text); }
            set { xScaleFactorTextBox.Text = value.ToString(); }
        }

        public float XTranslation
        {
            get { return I18n.ParseFloat(xTranslationTextBox.Text); }
            set { xTranslationTextBox.Text = value.ToString(); }
        }

        public float YScaleFactor
        {
            get { return I18n.ParseFloat(yScaleFactorTextBox.Text); }
            set { yScaleFactorTextBox.Text = value.ToString(); }
        }

        public float YTranslation
        {
            get { return I18n.ParseFloat(yTranslationTextBox.Text); }
            set { yTranslationTextBox.Text = value.ToString(); }
        }

        private void yScaleFactorTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        private void yTranslationTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        private void yScaleFactorTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            UiUtil.RealOnlyTextBoxKeyPress(sender, e);
        }

        private void yTranslationTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            UiUtil.RealOnlyTextBoxKeyPress(sender, e);
        }
    }
}
