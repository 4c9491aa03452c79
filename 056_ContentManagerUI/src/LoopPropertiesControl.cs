/*
 * Maps ILoopContent.LoopTimes onto a loop check box, a Forever radio and a count radio with an
 * up-down: 0 means forever, 1 means no looping and 2 or more a finite count. CheckRadioButtonState
 * keeps visibility and enablement consistent and runs from the constructor, the
 * AllowFiniteLoopCount setter and every checked-change handler. Disabling the control unchecks the
 * loop box, so Write then stores 1.
 */
using System;
using ContentManager.DataModel;
using System.Windows.Forms;
using ContentManager.Services;

namespace ContentManager.UI
{
    public partial class LoopPropertiesControl : EntityPropertiesControl
    {
        public LoopPropertiesControl()
        {
            InitializeComponent();
            _loopCheckBox.CheckedChanged += LoopCheckBox_CheckedChanged;
            // _allowFiniteLoopCount is still false here, so this first pass hides the count
            // controls and checks Forever; the next line shows them again.
            CheckRadioButtonState();

            AllowFiniteLoopCount = true;
        }

        private bool _allowFiniteLoopCount;
      
        public bool AllowFiniteLoopCount
        {
            get
            {
                return _allowFiniteLoopCount;
            }
            set
            {
                _allowFiniteLoopCount = value;
                CheckRadioButtonState();
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            ILoopContent loopContent = (ILoopContent)value;
            if (loopContent.LoopTimes == 0)
            {
                _loopCheckBox.Checked = true;
                _foreverRadioButton.Checked = true;
            }
            else if (loopContent.LoopTimes == 1)
            {
                _loopCheckBox.Checked = false;
            }
            else
            {
                _loopCheckBox.Checked = true;
                // With finite counts off, Forever stays checked, so a stored 5 is written back as
                // 0.
                if(_allowFiniteLoopCount)
                {
                    _loopCountRadioButton.Checked = true;
                    // Negative LoopTimes also land here and the setter raises them to 2, so -3
                    // becomes 2.
                    FiniteLoopCount = loopContent.LoopTimes;
                }               
            }
        }

        public override void Write(object value)
        {
            base.Write(value);

            ILoopContent loopContent = (ILoopContent)value;

            // Looping counts only while the control is enabled; the finite count is used only when
            // its radio is checked and finite counts are allowed, otherwise 0 is stored.
            if (Enabled && _loopCheckBox.Checked)
            {
                loopContent.LoopTimes = 
                    _loopCountRadioButton.Checked && _allowFiniteLoopCount 
                    ? FiniteLoopCount : 0;
            }
            else
            {
                loopContent.LoopTimes = 1;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if(!Enabled)
            {
                _loopCheckBox.Checked = false;
            }
        }

        private void LoopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
            CheckRadioButtonState();
        }

        public int FiniteLoopCount
        {
            get
            {
                return (int)_loopCountUpDown.Value;
            }
            set
            {
                if (value < 2)
                {
                    value = 2;
                }
                // NumericUpDown throws ArgumentOutOfRangeException for a value above its Maximum,
                // which the designer leaves at its default.
                _loopCountUpDown.Value = value;
            }
        }

        private void ForeverRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
            CheckRadioButtonState();
        }

        private void LoopCountRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
            CheckRadioButtonState();
        }

        private void CheckRadioButtonState()
        {
            _loopCountUpDown.Visible = _loopCountLabel.Visible = _loopCountRadioButton.Visible = Enabled && _allowFiniteLoopCount;

            if (Enabled && _allowFiniteLoopCount)
            {
                _foreverRadioButton.Visible = true;
                _foreverRadioButton.Enabled = _loopCheckBox.Checked;
                _loopCountUpDown.Enabled = _loopCountLabel.Enabled = _loopCheckBox.Checked && _loopCountRadioButton.Checked;
            }
            else
            {
                _foreverRadioButton.Visible = false;
                // Forcing Forever keeps a hidden count radio from staying selected, so Write falls
                // back to 0 when looping.
                _foreverRadioButton.Checked = true;
            }
        }
    }
}
