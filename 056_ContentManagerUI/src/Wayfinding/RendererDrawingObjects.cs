using System;
using System.Drawing;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// The pens and brushes a wayfinding renderer draws its items with during one Draw: one pair in the colour of
    /// unselected items, one in the colour of the selected item. Disposing frees them.
    /// </summary>
    public sealed class RendererDrawingObjects : IDisposable
    {
        public RendererDrawingObjects(Color unselectedColor, Color selectedColor)
        {
            UnselectedPen = new Pen(unselectedColor);
            SelectedPen = new Pen(selectedColor);
            UnselectedBrush = new SolidBrush(unselectedColor);
            SelectedBrush = new SolidBrush(selectedColor);
        }

        public Pen UnselectedPen { get; }

        public Pen SelectedPen { get; }

        public Brush UnselectedBrush { get; }

        public Brush SelectedBrush { get; }

        public void Dispose()
        {
            UnselectedPen.Dispose();
            SelectedPen.Dispose();
            UnselectedBrush.Dispose();
            SelectedBrush.Dispose();
        }
    }
}
