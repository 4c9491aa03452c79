/*
 * Pairs the category tree with a status label below it and shows each message the tree reports in
 * that label.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.DynamicUrls
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class CategorySelector : UserControl
    {
        private IContainer components;
        private CategorySelectControl categorySelectControl;
        private Label statusLabel;

        public CategorySelector()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates the tree; reported messages
            // replace the label's initial prompt.
            categorySelectControl.CategorySelectChangeStatus +=
                CategorySelectControl_CategorySelectChangeStatus;
        }

        public CategorySelectControl CategorySelectControl
        {
            get { return categorySelectControl; }
            set { categorySelectControl = value; }
        }

        private void CategorySelectControl_CategorySelectChangeStatus(string status)
        {
            // An empty status clears the label.
            statusLabel.Text = status;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            statusLabel = new Label();
            categorySelectControl = new CategorySelectControl();
            SuspendLayout();
            // 
            // statusLabel
            // 
            statusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            statusLabel.AutoSize = true;
            statusLabel.Location = new Point(3, 156);
            statusLabel.MaximumSize = new Size(300, 0);
            statusLabel.Name = "statusLabel";
            statusLabel.Size = new Size(126, 13);
            statusLabel.TabIndex = 1;
            statusLabel.Text = "Please select a category.";
            // 
            // categorySelectControl
            // 
            categorySelectControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            categorySelectControl.DataHelper = null;
            categorySelectControl.DrawMode = TreeViewDrawMode.OwnerDrawText;
            categorySelectControl.HideSelection = false;
            categorySelectControl.ImageIndex = 0;
            categorySelectControl.Location = new Point(0, 3);
            categorySelectControl.Name = "categorySelectControl";
            categorySelectControl.SelectedCategoryId = new Guid("00000000-0000-0000-0000-000000000000");
            categorySelectControl.SelectedImageIndex = 0;
            categorySelectControl.Size = new Size(343, 148);
            categorySelectControl.TabIndex = 0;
            // 
            // CategorySelector
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(statusLabel);
            Controls.Add(categorySelectControl);
            Name = "CategorySelector";
            Size = new Size(343, 189);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
