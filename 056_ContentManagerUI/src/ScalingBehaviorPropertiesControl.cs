/*
 * Edits the scale mode of a ContentFeedContent in a small panel. Read loads the entity's ScaleMode
 * into the drop-down, and Write stores the chosen mode back, each after the base class handles its
 * own part. Both methods cast the value, so they throw unless it is a ContentFeedContent.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Forms.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public class ScalingBehaviorPropertiesControl : EntityPropertiesControl
    {
        private IContainer components;
        private Label scalingBehaviorDefaultLabel;
        private ImageScaleModeComboBox _imageScaleModeComboBox;

        public ScalingBehaviorPropertiesControl()
        {
            InitializeComponent();
        }
        public override void Read(Object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            var imageScaleModeProperties = (ContentFeedContent)value;
            _imageScaleModeComboBox.ScaleMode = imageScaleModeProperties.ScaleMode;
        }

        public override void Write(Object value)
        {
            base.Write(value);

            var imageScaleModeProperties = (ContentFeedContent)value;
            imageScaleModeProperties.ScaleMode = _imageScaleModeComboBox.ScaleMode;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The drop-down uses DropDownList style, so users can only pick a listed scale mode and
        /// cannot type one in.
        /// </summary>
        private void InitializeComponent()
        {
            this.scalingBehaviorDefaultLabel = new Label();
            this._imageScaleModeComboBox = new ImageScaleModeComboBox();
            this.SuspendLayout();
            // 
            // scalingBehaviorDefaultLabel
            // 
            this.scalingBehaviorDefaultLabel.AutoSize = true;
            this.scalingBehaviorDefaultLabel.Location = new Point(3, 6);
            this.scalingBehaviorDefaultLabel.Name = "scalingBehaviorDefaultLabel";
            this.scalingBehaviorDefaultLabel.Size = new Size(124, 13);
            this.scalingBehaviorDefaultLabel.TabIndex = 3;
            this.scalingBehaviorDefaultLabel.Text = "Scaling behavior default:";
            // 
            // _imageScaleModeComboBox
            // 
            this._imageScaleModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._imageScaleModeComboBox.FormattingEnabled = true;
            this._imageScaleModeComboBox.Location = new Point(141, 3);
            this._imageScaleModeComboBox.Name = "_imageScaleModeComboBox";
            this._imageScaleModeComboBox.Size = new Size(234, 21);
            this._imageScaleModeComboBox.TabIndex = 4;
            // 
            // ScalingBehaviorPropertiesControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._imageScaleModeComboBox);
            this.Controls.Add(this.scalingBehaviorDefaultLabel);
            this.Name = "ScalingBehaviorPropertiesControl";
            this.Size = new Size(378, 27);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
