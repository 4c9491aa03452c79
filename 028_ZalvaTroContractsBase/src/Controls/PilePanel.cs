/*
 * A Canvas variant that lets children stack on top of each other. Every child marked pilable,
 * which is the default, is stretched over the whole panel. Other children are placed by their
 * Canvas Left, Right, Top and Bottom values. The panel measures its children but reports no
 * desired size of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.Contracts.Base.Controls
{
    public class PilePanel : Canvas
    {
        #region Instance Properties

        /// <summary>
        /// Each child is measured so its DesiredSize is ready for ArrangeOverride. The panel itself
        /// asks for 0 by 0, so its size comes from its parent layout.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in base.Children) {
                if (child != null) {
                    child.Measure(availableSize);
                }
            }

            return new(0, 0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in base.Children) {
                if (child != null) {
                    Rect bounds;

                    // Pilable children all get the same rectangle, the full final size, so they
                    // overlap at the origin.
                    if (GetPilable(child)) {
                        bounds = new Rect(new Point(0, 0), finalSize);
                    } else {
                        double? left = GetLeft(child);
                        double? right = GetRight(child);
                        double? top = GetTop(child);
                        double? bottom = GetBottom(child);

                        // Determine the final X position
                        double finalX;

                        // Left wins over Right. With neither set, the child sits at 0. With only
                        // Right set, the child is aligned from the far edge: a width of 800, a
                        // desired width of 200 and Right 50 give an X of 550.
                        if (double.IsNaN(left!.Value)) {
                            if (double.IsNaN(right!.Value)) {
                                finalX = 0;
                            } else {
                                finalX = (finalSize.Width - child.DesiredSize.Width) - right.Value;
                            }
                        } else {
                            finalX = left.Value;
                        }

                        // Determine the final Y position
                        double finalY;

                        // The same rule applies vertically: Top wins over Bottom, and with neither
                        // set the child sits at 0.
                        if (double.IsNaN(top!.Value)) {
                            if (double.IsNaN(bottom!.Value)) {
                                finalY = 0;
                            } else {
                                finalY = (finalSize.Height - child.DesiredSize.Height) - bottom.Value;
                            }
                        } else {
                            finalY = top.Value;
                        }

                        // Non-pilable children keep their measured size and are not stretched.
                        bounds = new Rect(new Point(finalX, finalY), child.DesiredSize);
                    }

                    child.Arrange(bounds);
                }
            }

            return finalSize;
        }

        /// <summary>
        /// The default is true, so any child without an explicit value fills the whole panel.
        /// </summary>
        public static readonly DependencyProperty IsPilableProperty =
            DependencyProperty.Register("IsPilableProperty", typeof(bool), typeof(UIElement), new UIPropertyMetadata(true));

        public static bool GetPilable(UIElement u)
        {
            return (bool)u.GetValue(IsPilableProperty);
        }

        public static void SetPilable(UIElement u, bool value)
        {
            u.SetValue(IsPilableProperty, value);
        }

        #endregion
    }
}
