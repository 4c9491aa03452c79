/*
 * A custom control shows ten labels, one per digit, in a phone-style three-by-four grid and raises
 * NumberPressed when a label is pressed or SendNumber is called. CreateNumberLabels builds the
 * labels once, in the constructor. UpdateNumberLabels recomputes their size, colours, font and
 * position, and runs again after every style property set and every resize. Each label keeps its
 * digit in Tag, which the mouse handler reads back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvaTro.ContentPlayerShared
{
    public partial class OnScreenNumericKeypad : Control
    {
        /// <summary>
        /// The index of each label equals the digit it shows, and the fixed grid placement relies
        /// on that.
        /// </summary>
        private Label[] _numberLabels;

        private Color _numberForeColor = SystemColors.ActiveCaptionText;

        public Color NumberForeColor
        {
            get { return _numberForeColor; }
            set
            {
                _numberForeColor = value;
                UpdateNumberLabels();
            }
        }

        private Color _numberBackColor = SystemColors.ActiveCaption;


        public Color NumberBackColor
        {
            get { return _numberBackColor; }
            set
            {
                _numberBackColor = value;
                UpdateNumberLabels();
            }
        }

        private Font _numberFont = SystemFonts.CaptionFont;

        public Font NumberFont
        {
            get { return _numberFont; }
            set
            {
                _numberFont = value;
                UpdateNumberLabels();
            }
        }

        private int _numberSpacing = 3;

        public int NumberSpacing
        {
            get { return _numberSpacing; }
            set
            {
                // Values outside 0 to 20 are silently ignored, and the previous spacing stays in
                // effect.
                if (value >= 0 && value <= 20)
                {
                    _numberSpacing = value;
                    UpdateNumberLabels();
                }
            }
        }

        public OnScreenNumericKeypad()
        {
            InitializeComponent();

            CreateNumberLabels();
            UpdateNumberLabels();
        }

        private void UpdateNumberLabels()
        {
            // Resizes and property sets can arrive before the labels exist, so layout is skipped
            // until they are created.
            if (_numberLabels == null)
                return;

            this.SuspendLayout();

            // Two gaps split three columns and three gaps split four rows. For example, at 304x309
            // with spacing 8, the width is (304-16)/3 = 96 and the height is (309-24)/4 = 71, and
            // integer division leaves the spare pixel at the bottom.
            int labelWidth = (this.ClientSize.Width - (NumberSpacing * 2)) / 3;
            int labelHeight = (this.ClientSize.Height - (NumberSpacing * 3)) / 4;
            Size labelSize = new Size(labelWidth, labelHeight);

            foreach (Label numLabel in _numberLabels)
            {
                numLabel.ForeColor = _numberForeColor;
                numLabel.BackColor = _numberBackColor;
                numLabel.Font = _numberFont;
                numLabel.Size = labelSize;
            }

            int labelWidthAndSpace = labelWidth + NumberSpacing;
            // With the example numbers, the columns start at x = 0, 104 and 208 and the rows at y
            // = 0, 79, 158 and 237.
            int[] xLocations = { 0, labelWidthAndSpace, labelWidthAndSpace * 2 };

            int labelHeightAndSpace = labelHeight + NumberSpacing;
            int[] yLocations = { 0, labelHeightAndSpace, labelHeightAndSpace * 2, labelHeightAndSpace * 3 };

            _numberLabels[7].Location = new Point(xLocations[0], yLocations[0]);  // 7
            _numberLabels[8].Location = new Point(xLocations[1], yLocations[0]);  // 8
            _numberLabels[9].Location = new Point(xLocations[2], yLocations[0]);  // 9

            _numberLabels[4].Location = new Point(xLocations[0], yLocations[1]); // 4
            _numberLabels[5].Location = new Point(xLocations[1], yLocations[1]);  // 5
            _numberLabels[6].Location = new Point(xLocations[2], yLocations[1]);  // 6

            _numberLabels[1].Location = new Point(xLocations[0], yLocations[2]);  // 1
            _numberLabels[2].Location = new Point(xLocations[1], yLocations[2]);  // 2
            _numberLabels[3].Location = new Point(xLocations[2], yLocations[2]);  // 3
            // Zero sits alone in the middle column of the bottom row, so the two outer cells of
            // that row stay empty.
            _numberLabels[0].Location = new Point(xLocations[1], yLocations[3]);      // 0

            this.ResumeLayout();
        }

        private void CreateNumberLabels()
        {
            _numberLabels = new Label[10];
            for (int number = 0; number < _numberLabels.Length; number++)
            {
                Label numLabel = new Label();
                numLabel.AutoSize = false;
                // The location and size set here are placeholders that UpdateNumberLabels replaces
                // right after creation.
                numLabel.Location = new Point(3, 0);
                numLabel.Name = "numberLabel" + number.ToString();
                numLabel.Size = new Size(100, 87);
                numLabel.TabIndex = number;
                numLabel.Tag = number;
                numLabel.Text = number.ToString();
                numLabel.TextAlign = ContentAlignment.MiddleCenter;
                // MouseDown fires as soon as the button goes down, without waiting for release.
                numLabel.MouseDown += new MouseEventHandler(NumberLabel_MouseDown);
                _numberLabels[number] = numLabel;
                this.Controls.Add(numLabel);
            }
        }

        private void NumberLabel_MouseDown(object sender, MouseEventArgs e)
        {
            Label numLabel = (Label) sender;
            int number = (int) numLabel.Tag;
            // Mouse presses and keyboard input both go through SendNumber, so subscribers see a
            // single event path.
            SendNumber(number);
        }

        /// <summary>
        /// No range check is made, so any int is passed on to subscribers unchanged.
        /// </summary>
        public void SendNumber(int number)
        {
            OnNumberPressed(new NumericKeypressEventArgs(number));
        }

        public event EventHandler<NumericKeypressEventArgs> NumberPressed;
        protected virtual void OnNumberPressed(NumericKeypressEventArgs e)
        {
            // With no subscribers, the press is dropped.
            if (NumberPressed != null)
                NumberPressed(this, e);
        }


        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The grid is recalculated on each resize so the labels keep filling the client area.
            UpdateNumberLabels();
        }
    }
}
