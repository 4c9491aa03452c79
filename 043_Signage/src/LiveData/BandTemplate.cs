using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ContentManager.DataModel;

namespace Signage.LiveData
{
    /// <summary>Encapsulates data pertinent to the appearance of items in a BandViewModel.</summary>
    public class BandTemplate
    {
        /// <summary>Constructs a BandTemplate.</summary>
        /// <param name="itemData">The items in the band.</param>
        /// <param name="highlightedItemData">Items being shown in the highlighted container, or null if none are to be shown.</param>
        /// <exception cref="ArgumentNullException">If itemData is null.</exception>
        public BandTemplate(IEnumerable<FieldData> itemData, IEnumerable<FieldData> highlightedItemData = null)
        {
            if (itemData == null)
                throw new ArgumentNullException("itemData");

            ItemData = itemData.ToList().AsReadOnly();
            // A missing highlighted list becomes empty, so HighlightedItemData is never null
            // despite its summary.
            HighlightedItemData = (highlightedItemData ?? Enumerable.Empty<FieldData>()).ToList().AsReadOnly();
        }

        /// <summary>Gets a collection of FieldData containing the band items.</summary>
        public ReadOnlyCollection<FieldData> ItemData { get; }

        /// <summary>Gets a collection of FieldData containing the items being shown in the highlighted container, or null if none are to be shown.</summary>
        public ReadOnlyCollection<FieldData> HighlightedItemData { get; }
    }
}
