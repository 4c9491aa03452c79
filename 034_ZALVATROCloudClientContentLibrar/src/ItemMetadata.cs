/*
 * Identifies one library item recovered from a download URL: its type, item id, a drive id for
 * drive items and a format for tables. IsValid checks that the combination is complete.
 */
namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class ItemMetadata
    {
        /// <summary>
        /// Starts as a drive item, so a parse that fails early still leaves ItemType set to
        /// DriveItem.
        /// </summary>
        public ItemMetadata()
        {
            ItemType = ItemType.DriveItem;
        }

        public ItemType ItemType { get; set; }

        public string? ItemId { get; set; }

        public string? DriveId { get; set; }

        public TableFormat? TableFormat { get; set; }

        /// <summary>
        /// The item id must parse as a Guid for every type. Drive items also need a Guid drive id
        /// and tables a format, so a table with a valid id but no csv, json or rss suffix is
        /// invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (ItemType == ItemType.Unknown)
                {
                    return false;
                }

                if (!Guid.TryParse(ItemId, out _))
                {
                    return false;
                }

                if (ItemType == ItemType.DriveItem && !Guid.TryParse(DriveId, out _))
                {
                    return false;
                }

                if (ItemType == ItemType.Table && !TableFormat.HasValue)
                {
                    return false;
                }

                return true;
            }
        }

        public override string ToString()
        {
            return $"{ItemType}: {ItemId}";
        }
    }
}
