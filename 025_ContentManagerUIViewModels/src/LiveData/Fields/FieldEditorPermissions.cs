/*
 * Holds the on/off flags that decide which editing actions a field editor offers.
 * FieldEditorViewModel creates one instance per editor and exposes it as Permissions. The setters
 * are internal, so only code in this assembly changes the flags, such as the editor constructors
 * and the copy-message handler; views can only read them. Six flags start true and thirteen start
 * false in the backing fields. FieldEditorViewModel's constructor then turns on the image,
 * interactivity and pagination flags, and subclasses adjust others, while every setter goes
 * through SetProperty from the base class.
 */
using ZalvaTro.Base;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldEditorPermissions : MvvmViewModelBase
    {
        public bool CanBringToFrontAndSendToBack
        {
            get => _canBringToFrontAndSendToBack;
            internal set => SetProperty(ref _canBringToFrontAndSendToBack, value);
        }

        /// <summary>
        /// Starts false. FieldEditorViewModel.CanChangeExpression only mirrors it, so expression
        /// changes stay off until code in this assembly sets it.
        /// </summary>
        public bool CanChangeExpression
        {
            get { return _canChangeExpression; }
            internal set { SetProperty(ref _canChangeExpression, value); }
        }

        public bool CanConvertText
        {
            get => _canConvertText;
            internal set => SetProperty(ref _canConvertText, value);
        }

        public bool CanCopy
        {
            get => _canCopy;
            internal set => SetProperty(ref _canCopy, value);
        }

        public bool CanCopyFormat
        {
            get => _canCopyFormat;
            internal set => SetProperty(ref _canCopyFormat, value);
        }

        public bool CanDelete
        {
            get => _canDelete;
            internal set => SetProperty(ref _canDelete, value);
        }

        public bool CanEditFieldName
        {
            get => _canEditFieldName;
            internal set => SetProperty(ref _canEditFieldName, value);
        }

        /// <summary>
        /// Besides gating the editor's own CanEditText, this flag decides whether
        /// FieldEditorViewModel.IsEditingText accepts any change at all; FieldFieldEditorViewModel
        /// clears it in its constructor.
        /// </summary>
        public bool CanEditText
        {
            get => _canEditText;
            internal set => SetProperty(ref _canEditText, value);
        }

        public bool CanOverridePasteFormat
        {
            get => _canOverridePasteFormat;
            internal set => SetProperty(ref _canOverridePasteFormat, value);
        }

        /// <summary>
        /// Starts false. FieldEditorViewModel.HandleCopyFieldMessage sets it true when a format
        /// copy message arrives, and nothing in these classes sets it back.
        /// </summary>
        public bool CanPasteFormat
        {
            get => _canPasteFormat;
            internal set => SetProperty(ref _canPasteFormat, value);
        }

        /// <summary>
        /// False by default here, but the FieldEditorViewModel constructor turns this flag on,
        /// along with CanSetHighlightedImage, CanSetInteractivity and CanSetPagination.
        /// </summary>
        public bool CanSetBackgroundImage
        {
            get { return _canSetBackgroundImage; }
            internal set { SetProperty(ref _canSetBackgroundImage, value); }
        }

        public bool CanSetBuiltin
        {
            get => _canSetBuiltin;
            internal set => SetProperty(ref _canSetBuiltin, value);
        }

        public bool CanSetClock
        {
            get => _canSetClock;
            internal set => SetProperty(ref _canSetClock, value);
        }

        public bool CanSetHighlightedImage
        {
            get { return _canSetHighlightedImage; }
            internal set { SetProperty(ref _canSetHighlightedImage, value); }
        }

        public bool CanSetInteractivity
        {
            get => _canSetInteractivity;
            internal set => SetProperty(ref _canSetInteractivity, value);
        }

        public bool CanSetOrientation
        {
            get => _canSetOrientation;
            internal set => SetProperty(ref _canSetOrientation, value);
        }

        public bool CanSetPagination
        {
            get { return _canSetPagination; }
            internal set { SetProperty(ref _canSetPagination, value); }
        }

        public bool CanSetPaginationImage
        {
            get { return _canSetPaginationImage; }
            internal set { SetProperty(ref _canSetPaginationImage, value); }
        }

        public bool CanSetPaginationKind
        {
            get => _canSetPaginationKind;
            internal set => SetProperty(ref _canSetPaginationKind, value);
        }

        /// <summary>
        /// Only these six backing fields start true: layering, text conversion, copy, copy format,
        /// delete and text editing. Every other flag must be enabled explicitly.
        /// </summary>
        private bool _canBringToFrontAndSendToBack = true;
        private bool _canChangeExpression;
        private bool _canConvertText = true;
        private bool _canCopy = true;
        private bool _canCopyFormat = true;
        private bool _canDelete = true;
        private bool _canEditFieldName;
        private bool _canEditText = true;
        private bool _canOverridePasteFormat;
        private bool _canPasteFormat;
        private bool _canSetBackgroundImage;
        private bool _canSetBuiltin;
        private bool _canSetClock;
        private bool _canSetHighlightedImage;
        private bool _canSetInteractivity;
        private bool _canSetOrientation;
        private bool _canSetPagination;
        private bool _canSetPaginationImage;
        private bool _canSetPaginationKind;
    }
}
