/*
 * Hosts a multi-step wizard dialog that shows one WizardPage at a time in a stack of top-docked
 * labels, a content panel and a button row. Pages are kept in a history list. Assigning
 * CurrentPage detaches the old page's control, drops stored pages after it when the new page is
 * unknown, appends the new page and attaches it. Previous and Forth move along the stored list,
 * but the Next button only raises NextClicked, so the caller decides which page follows. Button
 * states are recomputed on each page change and whenever the current content control reports a
 * validity change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Properties;
using ContentManager.Util;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Carries the answer that OnHaveNextQuery reads back from HaveNextQuery handlers; it is false
    /// unless set.
    /// </summary>
    public class HaveNextQueryEventArgs : EventArgs
    {
        public bool HaveNext { get; init; } = false;
    }

    public class WizardPage
    {
        public string Caption { get; init; } = string.Empty;

        public string TopDescription { get; init; } = string.Empty;

        public string BottomDescription { get; init; } = string.Empty;

        /// <summary>
        /// Pixel height given to the content panel through ContentPanelHeight when this page
        /// becomes current.
        /// </summary>
        public int Height { get; init; } = 300;

        public virtual EntityPropertiesControl? ContentControl { get; init; }

        /// <summary>
        /// An application-specific parameter that is not used in any way by the <see cref="WizardPage"/> class
        /// and can be used for any purpose. Can be null.
        /// </summary>
        public object? Data { get; init; }

        /// <summary>
        /// Calculates whether the Next button should be activated when <see cref="WizardForm"/>
        /// becomes current.
        /// </summary>
        public bool NextButtonState
        {
            // Starts from the content control's answer, or true when there is no control, and
            // returns whatever value remains after the CalculateNextButtonState subscribers have
            // run.
            get
            {
                // Combine the calculation from the content control and any optional subscribers.
                var e = new FieldEventArgs<bool>(ContentControl?.NextButtonState ?? true);
                OnCalculateNextButtonState(e);
                return e.Value;
            }
        }

        public event EventHandler<FieldEventArgs<bool>> CalculateNextButtonState;

        protected virtual void OnCalculateNextButtonState(FieldEventArgs<bool> e)
        {
            CalculateNextButtonState?.Invoke(this, e);
        }

        /// <summary>
        /// Calculates whether the Finish button should be activated when <see cref="WizardForm"/>
        /// becomes current.
        /// </summary>
        public bool FinishButtonState
        {
            // Works like NextButtonState, seeded from the content control's FinishButtonState and
            // passed through CalculateFinishButtonState.
            get
            {
                // Combine the calculation from the content control and any optional subscribers.
                var e = new FieldEventArgs<bool>(ContentControl?.FinishButtonState ?? true);
                OnCalculateFinishButtonState(e);
                return e.Value;
            }
        }

        public event EventHandler<FieldEventArgs<bool>> CalculateFinishButtonState;

        protected virtual void OnCalculateFinishButtonState(FieldEventArgs<bool> e)
        {
            CalculateFinishButtonState?.Invoke(this, e);
        }
    }

    public class WizardForm : Form
    {
        #region Private Variables

        /// <summary>
        /// Null before the first page is assigned and briefly while the CurrentPage setter switches
        /// pages.
        /// </summary>
        private WizardPage? _currentPage;
        /// <summary>
        /// Pages in visit order; Back and Forth index into this list relative to the position of
        /// _currentPage.
        /// </summary>
        private readonly List<WizardPage> _pages = new();

        #endregion
        #region Windows Forms Designer Generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Label _captionLabel;
        private Label _topDescriptionLabel;
        private Panel _contentPanel;
        private Label _bottomDescriptionLabel;
        private Panel _bottomPanel;
        private Button _cancelButton;
        private Button _finishButton;
        private Button _nextButton;
        private Button _previousButton;

        #endregion

        #region Constructor

        public WizardForm()
        {
            InitializeComponent();
            // Rebuilds the caption font at 10 pt bold, keeping the designer font's family.
            _captionLabel.Font = new(_captionLabel.Font.Name, 10, FontStyle.Bold, GraphicsUnit.Point, 0);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the height of the content panel and fits the form to it.
        /// </summary>
        private int ContentPanelHeight
        {
            set
            {
                // Only the panel height changes. Every section is docked to the top, so the form
                // is then fitted to the bottom panel's new bottom edge. With the designer sizes, a
                // height of 300 stacks 33 + 33 + 300 + 33 + 57, giving a client height of 456.
                _contentPanel.ClientSize = new(_contentPanel.ClientSize.Width, value);
                ClientSize = new(ClientSize.Width, _bottomPanel.Bottom);
            }
        }

        private static void SetLabelText(Control label, string text)
        {
            // Takes the height the label chooses when auto-sized to the new text, then turns
            // AutoSize off so the top-docked label keeps that height while docking sets its width.
            label.AutoSize = true;
            label.Text = text;
            var storedHeight = label.Height;
            label.AutoSize = false;
            label.Height = storedHeight;
        }

        private string Caption
        {
            set => SetLabelText(_captionLabel, value);
        }

        private string TopDescription
        {
            set => SetLabelText(_topDescriptionLabel, value);
        }

        private string BottomDescription
        {
            set => SetLabelText(_bottomDescriptionLabel, value);
        }

        private int CurrentPageIndex
        {
            get { return _pages.IndexOf(_currentPage); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Occurs when <see cref="CurrentPage"/> property is changed.
        /// </summary>
        public event EventHandler CurrentPageChanged;

        /// <summary>
        /// Raises <see cref="CurrentPageChanged"/> event. Use when
        /// <see cref="CurrentPage"/> property is changed.
        /// </summary>
        protected virtual void OnCurrentPageChanged()
        {
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets current page without doing any additional operations such
        /// as disposing the current page. Raises CurrentPageChanged event.
        /// </summary>
        protected virtual void SetCurrentPage(WizardPage value)
        {
            // The value must not be null, since its members are read directly.
            _currentPage = value;

            // Activating new current page:
            if (_currentPage.ContentControl != null)
            {
                _currentPage.ContentControl.IsValidChanged += CurrentPage_IsValidChanged;
            }
            Caption = _currentPage.Caption;
            BottomDescription = _currentPage.BottomDescription;
            TopDescription = _currentPage.TopDescription;
            // Runs after the three labels are set, so the bottom panel's edge used by
            // ContentPanelHeight already reflects the new label heights.
            ContentPanelHeight = _currentPage.Height;
            if (_currentPage.ContentControl != null)
            {
                _currentPage.ContentControl.Dock = DockStyle.Top;
                // The control fills the panel's width at its own height, and Focus hands keyboard
                // input to the new page.
                _contentPanel.Controls.Add(_currentPage.ContentControl);
                _currentPage.ContentControl.Focus();
            }

            // Refreshes the buttons before CurrentPageChanged fires, so subscribers see the final
            // button states.
            CheckButtons();
            OnCurrentPageChanged();
        }

        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        public virtual WizardPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Doing nothing if the value is the same as current.
                if (ReferenceEquals(_currentPage, value))
                    return;

                // Deactivating previous current page if not null
                var previousPage = _currentPage;
                // For stored pages [A, B, C] with B current, assigning a new page D removes C and
                // gives [A, B, D]. Assigning the stored page A keeps the list and moves to index
                // 0.
                RemoveCurrentPage();

                // Updating stored list (if the new page is not in the list -
                // lopping off all of the pages after the previous one and
                // adding the new one):
                if (!_pages.Contains(value))
                {
                    // previousPage is null on the first assignment, and TruncatePageList then
                    // removes nothing.
                    TruncatePageList(previousPage);
                    _pages.Add(value);
                }

                SetCurrentPage(value);
            }
        }

        /// <summary>
        /// Updates the buttons when the validity of the current page changes.
        /// </summary>
        protected virtual void CurrentPage_IsValidChanged(object sender, EventArgs e)
        {
            CheckButtons();
        }

        protected virtual bool HavePreviousStored
        {
            // True only when the current page is not the first stored page.
            get { return CurrentPageIndex > 0; }
        }

        private void Back()
        {
            if (HavePreviousStored)
            {
                CurrentPage = _pages[CurrentPageIndex - 1];
            }
        }

        public virtual bool HaveNextStored
        {
            get { return CurrentPageIndex < _pages.Count - 1; }
        }

        public void Forth()
        {
            if (HaveNextStored)
            {
                CurrentPage = _pages[CurrentPageIndex + 1];
            }
        }

        /// <summary>
        /// Removes the control from the panel without disposing it, so a stored page can be shown
        /// again; Dispose releases it later.
        /// </summary>
        private void RemoveCurrentPage()
        {
            if (_currentPage == null) return;
            // Unsubscribing from the previous content control events:
            if (_currentPage.ContentControl != null)
            {
                _currentPage.ContentControl.IsValidChanged -= CurrentPage_IsValidChanged;
            }
            _contentPanel.Controls.Remove(_currentPage.ContentControl);
            _currentPage = null;
        }

        /// <summary>
        /// Removes all stored pages that follow the given page.
        /// </summary>
        private void TruncatePageList(WizardPage page)
        {
            if (page != null)
            {
                // IndexOf gives -1 for an unknown page, so index becomes 0 and the range check
                // below leaves the list untouched.
                var index = _pages.IndexOf(page) + 1;
                if (0 < index && index < _pages.Count)
                {
                    _pages.RemoveRange(index, _pages.Count - index);
                }
            }
        }

        private void CheckButtons()
        {
            _previousButton.Enabled = HavePreviousStored;
            // A page without a content control counts as valid.
            var valid = _currentPage.ContentControl == null || _currentPage.ContentControl.IsValid;
            _nextButton.Enabled = valid && _currentPage.NextButtonState;
            _finishButton.Enabled = valid && _currentPage.FinishButtonState;
            // When Next is disabled, Enter goes to Finish, whose DialogResult of OK closes the
            // dialog.
            AcceptButton = _nextButton.Enabled ? _nextButton : _finishButton;
        }

        #endregion

        #region Event Subscribers

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            Back();
        }

        /// <summary>
        /// Occurs when the Next button is clicked.
        /// </summary>
        public event EventHandler NextClicked;

        /// <summary>
        /// Raises <see cref="NextClicked"/> event.
        /// </summary>
        protected virtual void OnNextClicked()
        {
            NextClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does not change pages itself; NextClicked handlers are expected to set CurrentPage or
        /// call Forth.
        /// </summary>
        private void NextButton_Click(object sender, EventArgs e)
        {
            OnNextClicked();
        }

        /// <summary>
        /// Occurs when the wizard has to figure out whether there are
        /// next stored pages.
        /// </summary>
        public event EventHandler<HaveNextQueryEventArgs> HaveNextQuery;

        /// <summary>
        /// Returns false when nobody subscribes.
        /// </summary>
        protected virtual bool OnHaveNextQuery()
        {
            if (HaveNextQuery != null)
            {
                var args = new HaveNextQueryEventArgs();
                HaveNextQuery(this, args);
                return args.HaveNext;
            }

            return false;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Empties the panel first, then disposes the content control of every stored page,
                // including pages not currently shown and so absent from the form's control tree.
                _contentPanel.Controls.Clear();

                foreach (var page in _pages)
                {
                    page.ContentControl?.Dispose();
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _captionLabel = new();
            _topDescriptionLabel = new();
            _contentPanel = new();
            _bottomDescriptionLabel = new();
            _bottomPanel = new();
            _cancelButton = new();
            _finishButton = new();
            _nextButton = new();
            _previousButton = new();
            _bottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _captionLabel
            // 
            _captionLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            _captionLabel.Dock = DockStyle.Top;
            _captionLabel.Location = new System.Drawing.Point(0, 0);
            _captionLabel.Margin = new Padding(4, 0, 4, 0);
            _captionLabel.Name = "_captionLabel";
            _captionLabel.Padding = new Padding(7, 7, 7, 7);
            _captionLabel.Size = new System.Drawing.Size(512, 33);
            _captionLabel.TabIndex = 0;
            _captionLabel.Text = "Caption Label";
            _captionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _topDescriptionLabel
            // 
            _topDescriptionLabel.Dock = DockStyle.Top;
            _topDescriptionLabel.Location = new System.Drawing.Point(0, 33);
            _topDescriptionLabel.Margin = new Padding(4, 0, 4, 0);
            _topDescriptionLabel.Name = "_topDescriptionLabel";
            _topDescriptionLabel.Padding = new Padding(7, 7, 7, 7);
            _topDescriptionLabel.Size = new System.Drawing.Size(512, 33);
            _topDescriptionLabel.TabIndex = 1;
            _topDescriptionLabel.Text = "Top description label.";
            // 
            // _contentPanel
            // 
            _contentPanel.Dock = DockStyle.Top;
            _contentPanel.Location = new System.Drawing.Point(0, 66);
            _contentPanel.Margin = new Padding(4, 3, 4, 3);
            _contentPanel.Name = "_contentPanel";
            _contentPanel.Size = new System.Drawing.Size(512, 115);
            _contentPanel.TabIndex = 2;
            // 
            // _bottomDescriptionLabel
            // 
            _bottomDescriptionLabel.Dock = DockStyle.Top;
            _bottomDescriptionLabel.Location = new System.Drawing.Point(0, 181);
            _bottomDescriptionLabel.Margin = new Padding(4, 0, 4, 0);
            _bottomDescriptionLabel.Name = "_bottomDescriptionLabel";
            _bottomDescriptionLabel.Padding = new Padding(7, 7, 7, 7);
            _bottomDescriptionLabel.Size = new System.Drawing.Size(512, 33);
            _bottomDescriptionLabel.TabIndex = 3;
            _bottomDescriptionLabel.Text = "Bottom description label.";
            // 
            // _bottomPanel
            // 
            _bottomPanel.Controls.Add(_cancelButton);
            _bottomPanel.Controls.Add(_finishButton);
            _bottomPanel.Controls.Add(_nextButton);
            _bottomPanel.Controls.Add(_previousButton);
            _bottomPanel.Dock = DockStyle.Top;
            _bottomPanel.Location = new System.Drawing.Point(0, 214);
            _bottomPanel.Margin = new Padding(4, 3, 4, 3);
            _bottomPanel.Name = "_bottomPanel";
            _bottomPanel.Size = new System.Drawing.Size(512, 57);
            _bottomPanel.TabIndex = 4;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new System.Drawing.Point(411, 16);
            _cancelButton.Margin = new Padding(4, 3, 4, 3);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(88, 27);
            _cancelButton.TabIndex = 3;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _finishButton
            // 
            _finishButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _finishButton.DialogResult = DialogResult.OK;
            _finishButton.Location = new System.Drawing.Point(316, 16);
            _finishButton.Margin = new Padding(4, 3, 4, 3);
            _finishButton.Name = "_finishButton";
            _finishButton.Size = new System.Drawing.Size(88, 27);
            _finishButton.TabIndex = 2;
            _finishButton.Text = "&Finish";
            _finishButton.UseVisualStyleBackColor = true;
            // 
            // _nextButton
            // 
            _nextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _nextButton.Location = new System.Drawing.Point(222, 16);
            _nextButton.Margin = new Padding(4, 3, 4, 3);
            _nextButton.Name = "_nextButton";
            _nextButton.Size = new System.Drawing.Size(88, 27);
            _nextButton.TabIndex = 1;
            _nextButton.Text = "&Next >";
            _nextButton.UseVisualStyleBackColor = true;
            _nextButton.Click += NextButton_Click;
            // 
            // _previousButton
            // 
            _previousButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _previousButton.Location = new System.Drawing.Point(127, 16);
            _previousButton.Margin = new Padding(4, 3, 4, 3);
            _previousButton.Name = "_previousButton";
            _previousButton.Size = new System.Drawing.Size(88, 27);
            _previousButton.TabIndex = 0;
            _previousButton.Text = "< &Previous";
            _previousButton.UseVisualStyleBackColor = true;
            _previousButton.Click += PreviousButton_Click;
            // 
            // WizardForm
            // 
            AcceptButton = _nextButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new System.Drawing.Size(512, 315);
            Controls.Add(_bottomPanel);
            Controls.Add(_bottomDescriptionLabel);
            Controls.Add(_contentPanel);
            Controls.Add(_topDescriptionLabel);
            Controls.Add(_captionLabel);
            Icon = Resources.ContentManagerClient;
            Margin = new Padding(4, 3, 4, 3);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WizardForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Wizard";
            _bottomPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
