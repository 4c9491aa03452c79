using System.Drawing;
using System.Windows.Forms;
using ZalvaTro.Contracts.PlayerViews;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Supports drawing controls over others with partial transparency, where plain Invalidate
    /// would not repaint what lies behind them.
    /// </summary>
    public interface ITransparentControl : IPlayerSynchronizer
    {
        /// <summary>
        /// One-time invalidation algorithm.
        /// Recursive.
        /// Performs invalidation with AllPaintingInWmPaint set to true,
        /// and calls Update, and updates partially transparent regions while using
        /// global context.
        /// </summary>
        void InvalidateEx();

        /// <summary>
        /// One-time invalidation algorithm.
        /// Recursive.
        /// Performs invalidation with AllPaintingInWmPaint set to true,
        /// and calls Update, and updates partially transparent regions while using
        /// global context.
        /// </summary>
        /// <param name="rc">
        /// Invalidated rectangle in the coordinate system of this object.
        /// </param>
        void InvalidateEx(Rectangle rc);

        /// <summary>
        /// One-time invalidation algorithm.
        /// Recursive.
        /// Performs invalidation with AllPaintingInWmPaint set to true,
        /// and calls Update, and updates partially transparent regions while using
        /// global context.
        /// </summary>
        /// <param name="rgn">
        /// Invalidated Region in the coordinate system of this object.
        /// </param>
        void InvalidateEx(Region rgn);

        // Summary:
        //     Forces the control to invalidate its client area immediately and redraws itself
        //     and any child controls.
        void UpdateEx();

        /// <summary>
        /// Paints this control into the given graphics context, letting a parent paint its
        /// transparent children.
        /// </summary>
        void DoPaint(PaintEventArgs e);
    }
}
