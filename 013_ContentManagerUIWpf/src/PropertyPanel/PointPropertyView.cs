/*
 * Two-field editors for a point or a size, each with left and right labels beside right-aligned
 * text boxes of a given width. PointPropertyView's protected constructor builds and sizes the
 * controls. With initOnly false it also sets itself up as an X/Y point editor. The subclasses pass
 * true and then set their own labels, view model and column layout.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    public class RowSizePropertyView : PointPropertyView
    {
        /// <summary>
        /// The 50-unit text boxes make this a narrower size editor than SizePropertyView, which
        /// uses 111.
        /// </summary>
        public RowSizePropertyView()
            : base(true, 50)
        {
            LabelLeft.Content = "W";
            LabelRight.Content = "H";
            SizeViewModel sizeViewModel = new SizeViewModel();
            DataContext = sizeViewModel;
            // ShowLabel is set on the view model, and column 0 is kept here, unlike in
            // SizePropertyView.
            sizeViewModel.ShowLabel = true;
            // Columns 1 and 3 take Auto width, so they size to their content around the narrow
            // boxes.
            MainGrid.ColumnDefinitions[1].Width = GridLength.Auto;
            MainGrid.ColumnDefinitions[3].Width = GridLength.Auto;
        }
    }

    public class SizePropertyView : PointPropertyView
    {
        public SizePropertyView()
            : base(true, 111)
        {
            LabelLeft.Content = "W";
            LabelRight.Content = "H";
            DataContext = new SizeViewModel();
            RemoveFirstColumn();
        }
    }

    public partial class PointPropertyView : UserControl
    {
        public PointPropertyView()
            : this(false, 111)
        {
        }

        /// <summary>
        /// initOnly true leaves labels, data context and columns to the derived constructor;
        /// textWidth sets both text boxes.
        /// </summary>
        protected PointPropertyView(bool initOnly, double textWidth)
        {
            InitializeComponent();
            EditLeft.Width = textWidth;
            EditLeft.HorizontalAlignment = HorizontalAlignment.Right;
            EditRight.Width = textWidth;
            EditRight.HorizontalAlignment = HorizontalAlignment.Right;
            if (!initOnly)
            {
                LabelLeft.Content = "X";
                LabelRight.Content = "Y";
                DataContext = new PointViewModel();
                RemoveFirstColumn();
            }
        }

        /// <summary>
        /// Column 0 is collapsed to zero width rather than removed, so the indices of the other
        /// columns stay the same.
        /// </summary>
        protected void RemoveFirstColumn()
        {
            MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
        }
    }
}
