using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ContentManager.UI.Controls;
using ContentManager.UI.Properties;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Opening
{
    public partial class SplashForm : GenericSplashForm
    {
        public SplashForm()
        {
            InitializeComponent();
        }

        protected override Bitmap SplashImage()
        {
            // The resource stream is left open because GDI+ needs it for the bitmap's lifetime. A
            // wrong resource name yields a null stream, and Image.FromStream then throws.
            return
                (Bitmap)
                    Image.FromStream(
                        Assembly.GetExecutingAssembly()
                            .GetManifestResourceStream(
                                "ContentManager.UI.Opening.splash_image.png"));
        }

        // Show the form from within the application startup sequence.
        public new static void ShowSplashScreen()
        {
            ShowSplashScreen<SplashForm>(null);
        }

        protected override string CopyrightText()
        {
            var copyright =
                (AssemblyCopyrightAttribute) System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                    typeof (AssemblyCopyrightAttribute));
            if (copyright != null)
                return copyright.Copyright;
            return string.Empty;
        }

        protected override string ApplicationName => ContentManager.Util.Paths.ProductName;

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
        }
    }
}
