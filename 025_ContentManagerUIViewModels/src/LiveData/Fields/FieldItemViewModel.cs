/*
 * Base view model for one field entry in a live-data list, extended by the filter and sort
 * entries. It holds the entry's text and item type, along with the field names offered for
 * selection and a hover flag. Only those last two carry MediatorIgnoreProperty and
 * UndoIgnoreProperty.
 */
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;
using System.Collections.Generic;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.Util;
using Infragistics.Undo;
using ZalvaTro.Base;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData.Fields
{
    public class FieldItemViewModel : DirtyViewModelBase, IHoverFieldViewModel
    {
        #region Fields

        private string _text;
        private FieldItemType _itemType;
        private bool _isHovered;
        /// <summary>
        /// Starts as an empty sequence, not null.
        /// </summary>
        private IEnumerable<string> _fieldNames = Enumerable.Empty<string>();

        #endregion

        #region Constructors

        /// <summary>
        /// A null settings object passes a null undo manager to the base.
        /// </summary>
        public FieldItemViewModel(LayoutSettings settings)
            : base(settings?.UndoManager)
        {
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return _text; }
            // Stores the AsNullIfWhiteSpace result of the input, not the raw string.
            set { Set(ref _text, value.AsNullIfWhiteSpace()); }
        }

        public FieldItemType ItemType
        {
            get { return _itemType; }
            set { Set(ref _itemType, value); }
        }

        [MediatorIgnoreProperty]
        [UndoIgnoreProperty]
        public IEnumerable<string> FieldNames
        {
            get { return _fieldNames; }
            set { Set(ref _fieldNames, value); }
        }

        [MediatorIgnoreProperty]
        [UndoIgnoreProperty]
        public bool IsHovered
        {
            get { return _isHovered; }
            set { Set(ref _isHovered, value); }
        }

        #endregion
    }
}
