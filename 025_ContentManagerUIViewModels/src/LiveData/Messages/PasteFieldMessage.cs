/*
 * Message for a paste in one of two modes, chosen by the constructor. Given a field editor, it is
 * a format paste with no band or location. Given a band editor and a point, it is a content paste
 * at that point with no field editor. In each mode the unused properties stay null or at their
 * default values.
 */
using System.Drawing;

namespace ContentManager.UI.ViewModels.LiveData.Messages
{
    public class PasteFieldMessage
    {
        public PasteFieldMessage(ViewModels.LiveData.Fields.FieldEditorViewModel viewModel)
        {
            IsFormat = true;
            FieldViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        public PasteFieldMessage(BandEditorViewModel viewModel, Point location)
        {
            IsFormat = false;
            BandViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            Location = location;
        }

        public bool IsFormat { get; }

        public ViewModels.LiveData.Fields.FieldEditorViewModel FieldViewModel { get; }

        public BandEditorViewModel BandViewModel { get; }

        public Point Location { get; }
    }
}
