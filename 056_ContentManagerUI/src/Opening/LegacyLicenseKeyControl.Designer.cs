using GalaSoft.MvvmLight.Messaging;

namespace ContentManager.UI.Opening
{
    partial class LegacyLicenseKeyControl
    {
        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.TextBox _textBox1;
        System.Windows.Forms.TextBox _textBox2;
        System.Windows.Forms.TextBox _textBox3;
        System.Windows.Forms.TextBox _textBox4;
        System.Windows.Forms.TextBox _textBox5;
        System.Windows.Forms.TextBox _textBox6;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Messenger.Default.Unregister(this);
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            _textBox1 = new System.Windows.Forms.TextBox();
            _textBox2 = new System.Windows.Forms.TextBox();
            _textBox3 = new System.Windows.Forms.TextBox();
            _textBox4 = new System.Windows.Forms.TextBox();
            _textBox5 = new System.Windows.Forms.TextBox();
            _textBox6 = new System.Windows.Forms.TextBox();
            SuspendLayout();
            // 
            // _textBox1
            // 
            _textBox1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox1.Location = new System.Drawing.Point(3, 3);
            _textBox1.Name = "_textBox1";
            _textBox1.Size = new System.Drawing.Size(51, 20);
            _textBox1.TabIndex = 0;
            // 
            // _textBox2
            // 
            _textBox2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox2.Location = new System.Drawing.Point(60, 3);
            _textBox2.Name = "_textBox2";
            _textBox2.Size = new System.Drawing.Size(51, 20);
            _textBox2.TabIndex = 1;
            // 
            // _textBox3
            // 
            _textBox3.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox3.Location = new System.Drawing.Point(117, 3);
            _textBox3.Name = "_textBox3";
            _textBox3.Size = new System.Drawing.Size(51, 20);
            _textBox3.TabIndex = 2;
            // 
            // _textBox4
            // 
            _textBox4.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox4.Location = new System.Drawing.Point(174, 3);
            _textBox4.Name = "_textBox4";
            _textBox4.Size = new System.Drawing.Size(51, 20);
            _textBox4.TabIndex = 3;
            // 
            // _textBox5
            // 
            _textBox5.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox5.Location = new System.Drawing.Point(231, 3);
            _textBox5.Name = "_textBox5";
            _textBox5.Size = new System.Drawing.Size(51, 20);
            _textBox5.TabIndex = 4;
            // 
            // _textBox6
            // 
            _textBox6.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            _textBox6.Location = new System.Drawing.Point(288, 3);
            _textBox6.Name = "_textBox6";
            _textBox6.Size = new System.Drawing.Size(18, 20);
            _textBox6.TabIndex = 5;
            // 
            // LegacyLicenseKeyControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(_textBox6);
            Controls.Add(_textBox5);
            Controls.Add(_textBox4);
            Controls.Add(_textBox3);
            Controls.Add(_textBox2);
            Controls.Add(_textBox1);
            Name = "LicenseKeyControl";
            Size = new System.Drawing.Size(310, 27);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
