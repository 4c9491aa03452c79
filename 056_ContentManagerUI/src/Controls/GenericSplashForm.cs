using ZALVATRO.BaseLicensing;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace ContentManager.UI.Controls
{
    public class GenericSplashForm : TransparentForm
    {
        /// <summary>
        /// Shared by all static members; null before ShowSplashScreen and after CloseInstance.
        /// </summary>
        protected static GenericSplashForm _instance;

        private LegacyLicense _license;
        private float _loadingRatio;
        private string _loadingPhase = string.Empty;
        private System.ComponentModel.IContainer components;

        public GenericSplashForm()
        {
            InitializeComponent();
        }

        private void SetLicenseInternal(LegacyLicense license)
        {
            _license = license;
            UpdateSplash();
        }

        protected void SetPhaseInternal(string text, int phaseNumber, int totalPhases)
        {
            _loadingPhase = text;
            // Phase 2 of 4 gives 0.5; the ratio scales the progress chunk width in
            // PopulateSplashImage.
            _loadingRatio = phaseNumber / (float)totalPhases;
            UpdateSplash();
        }

        public static void SetPhase(string text, int phaseNumber, int totalPhases)
        {
            if (_instance != null)
                _instance.SetPhaseInternal(text, phaseNumber, totalPhases);
        }

        public static void SetLicense(LegacyLicense license)
        {
            if (_instance != null)
                _instance.SetLicenseInternal(license);
        }

        public static GenericSplashForm Instance
        {
            get
            {
                return _instance;
            }
        }

        protected virtual Bitmap SplashImage()
        {
            return null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UpdateSplash();
        }

        protected virtual void Initialize(object arg)
        {
        }

        private static void ShowForm<T>(object arg) where T : GenericSplashForm, new()
        {
            // Assigned before Initialize and Show, so SetPhase calls made from Initialize already
            // reach this form.
            _instance = new T();
            _instance.Initialize(arg);
            _instance.Show();
            // Pumps pending messages so the form is painted at once even if the caller keeps the
            // thread busy.
            System.Windows.Forms.Application.DoEvents();
        }

        protected static void ShowSplashScreen<T>(object arg) where T : GenericSplashForm, new()
        {
            ShowForm<T>(arg);
        }

        protected void UpdateSplash()
        {
            // Calls from another thread are re-run on the form's thread, and this call then
            // returns.
            if (InvokeRequired)
            {
                Invoke(new Action(UpdateSplash));
                return;
            }

            // The bitmap from SplashImage is disposed after SetBackground, so each redraw asks for
            // a new one.
            using (var result = SplashImage())
            {
                PopulateSplashImage(result);
                SetBackground(result);
            }
        }

        protected virtual string CopyrightText()
        {
            return string.Empty;
        }

        protected virtual string ApplicationName
        {
            get
            {
                return System.Windows.Forms.Application.ProductName;
            }
        }

        protected virtual void PopulateSplashImage(Bitmap result)
        {
            // Text starts at pixel (208, 28) of the bitmap, and each line moves down by a fixed
            // step.
            PointF textLocation = new PointF(208, 28);
            using (var graphics = Graphics.FromImage(result))
            using (var typeface = new Font("Segoe UI", 14))
            {
                graphics.DrawString(ApplicationName, typeface, new System.Drawing.SolidBrush(Color.White), textLocation);
                textLocation.Y += 32;

                using (var fontFace = new Font("Segoe UI", 10))
                {
                    graphics.DrawString(ContentManager.Util.Forms.ApplicationVersion, fontFace, new System.Drawing.SolidBrush(Color.White), textLocation);
                    textLocation.Y += 16;

                    if (_license != null)
                    {
                        string desc = _license.HasChecked ? _license.LicenseStateDescription() : string.Empty;
                        graphics.DrawString(desc, fontFace, new System.Drawing.SolidBrush(Color.White), textLocation);
                    }
                    textLocation.Y += 48;

                    graphics.DrawString(Application.CompanyName, fontFace, new System.Drawing.SolidBrush(Color.White), textLocation);
                    textLocation.Y += 16;
                    graphics.DrawString(CopyrightText(), fontFace, new System.Drawing.SolidBrush(Color.White), textLocation);
                    textLocation.Y += 16;

                    graphics.DrawString("http://www.signage-vendor.example", fontFace, new System.Drawing.SolidBrush(Color.White), textLocation);
                }

                if (!string.IsNullOrEmpty(_loadingPhase))
                {
                    using (var phaseTypeface = new Font("Segoe UI", 8.25f))
                    {
                        Rectangle rcProgress = new Rectangle(257, 276, 250, 15);
                        if (ProgressBarRenderer.IsSupported)
                        {
                            ProgressBarRenderer.DrawHorizontalBar(graphics, rcProgress);
                            Rectangle rcMin = rcProgress;
                            // The 250 by 15 bar shrinks to 246 by 11 inside its frame; at a ratio
                            // of 0.5 the chunks fill 123 pixels.
                            rcMin.Inflate(-2, -2);
                            rcMin.Width = (int)(_loadingRatio * rcMin.Width);
                            ProgressBarRenderer.DrawHorizontalChunks(graphics, rcMin);
                        }
                        else
                        {
                            Rectangle rcMin = rcProgress;
                            // Without visual styles the full 250-pixel width is scaled, so 0.5
                            // fills 125 pixels in lime over a window-colored box.
                            rcMin.Width = (int)(_loadingRatio * rcMin.Width);
                            graphics.FillRectangle(System.Drawing.SystemBrushes.Window, rcProgress);
                            graphics.FillRectangle(System.Drawing.Brushes.Lime, rcMin);
                            graphics.DrawRectangle(System.Drawing.Pens.Black, rcProgress);
                        }

                        // The phase label sits directly above the bar, its top raised by the
                        // measured text height.
                        float height = graphics.MeasureString(_loadingPhase, phaseTypeface).Height;
                        graphics.DrawString(_loadingPhase, phaseTypeface, new System.Drawing.SolidBrush(Color.White), rcProgress.X, rcProgress.Y - height);
                    }
                }
            }
        }

        public static void CloseInstance()
        {
            // Skips a form that is gone or has no window handle yet, since Invoke needs a handle.
            if (_instance != null && !_instance.IsDisposed && !_instance.Disposing && _instance.IsHandleCreated)
            {
                if (_instance.InvokeRequired)
                {
                    _instance.Invoke(new Action(CloseInstance));
                    return;
                }

                var splash = _instance;
                // Cleared before Close so static calls arriving during closing find no instance.
                _instance = null;
                splash.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenericSplashForm));
            this.SuspendLayout();
            //
            // SplashForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(539, 300);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Content Manager";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
