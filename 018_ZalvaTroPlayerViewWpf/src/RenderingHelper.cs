/*
 * Forces a visual to re-render by writing a new integer to an attached property registered with
 * AffectsRender, so each write invalidates the target's rendering.
 */
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.PlayerViewWpf
{
    public class RenderingHelper : DependencyObject
    {
        /// <summary>
        /// One counter is shared by all targets. It is incremented before use, so the first call
        /// writes 1, which differs from the default of 0.
        /// </summary>
        private static int _s_last = 0;

        #region ForceRerender DependencyProperty

        public static readonly DependencyProperty ForceRerenderProperty =
            DependencyProperty.RegisterAttached("ForceRerender", typeof(int), typeof(RenderingHelper),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        #region public static int GetForceRerender(DependencyObject obj)

        public static int GetForceRerender(DependencyObject obj)
        {
            return (int)obj.GetValue(ForceRerenderProperty);
        }

        #endregion

        #region public static void SetForceRerender(DependencyObject obj, int value)

        public static void SetForceRerender(DependencyObject obj, int value)
        {
            obj.SetValue(ForceRerenderProperty, value);
        }

        #endregion

        #region public static void InvalidateRender(Visual target)

        public static void InvalidateRender(Visual target)
        {
            // Pre-incrementing guarantees a value different from any earlier one, since writing an
            // equal value would not count as a change.
            SetForceRerender(target, ++_s_last);
        }

        #endregion

        #endregion
    }
}
