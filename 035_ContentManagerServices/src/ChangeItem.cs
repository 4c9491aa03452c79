/*
 * Represents one change (an add, update or delete of a level) for sync, built from an audit entry
 * and serializable to XML. CreateChangeItem fills it in: a delete copies the level's id, name and
 * row version into backing fields and leaves Item null, while an add or update keeps the live
 * level in Item. ItemId, ItemName and ItemRowVersion then read through Item when it is set, and
 * fall back to the backing fields otherwise. The Type properties are skipped by the serializer,
 * and string mirrors carry their assembly-qualified names instead.
 */
using System;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentManager.Services
{
   public class ChangeItem
   {
      public ChangeItem()
      {
         // Default values.
         // Set aside some space that can be used for data.
         // These are not necessary for all sync operations.

         // Required for workstation sync otherwise these default out to Guid.Empty.
         ChannelId = Guid.Empty;

         // Required for cloud sync otherwise these default out to Guid.Empty.
         CompanyId = Guid.Empty;
      }

      /// <summary>
      /// If entry.Level is not an ExternallyReferencedLevel, only AuditTableItem is set, so
      /// ItemType stays null and Operation keeps its default.
      /// </summary>
      public static ChangeItem CreateChangeItem(AuditEntry entry, bool isDeletedItem, Guid companyId)
      {
         var level = entry.Level as ExternallyReferencedLevel;

         var changeItem = new ChangeItem();
         if (level != null)
         {
            // The passed companyId is written onto the level itself. The change item's own
            // CompanyId stays Guid.Empty.
            var companyItem = level as ICompanyItem;

            // This is to fix items that have a null CompanyId.
            // This happens when a user deletes an item after enabling cloud sync but before syncing.
            if (companyItem != null)
               companyItem.CompanyId = companyId;

            if (level.Parent != null)
            {
               changeItem.ParentId = level.Parent.UniqueId;
               changeItem.ParentType = level.Parent.GetType();
               changeItem.ParentName = level.Parent.Name;
            }

            changeItem.ItemType = level.GetType();

            if (isDeletedItem)
            {
               // Item stays null for deletes, so these values live in the backing fields and are
               // what the getters return.
               changeItem.ItemId = level.UniqueId;
               changeItem.ItemName = level.Name;
               changeItem.ItemRowVersion = level.RowVersion;
               changeItem.Operation = ChangeOperation.Delete;

               var content = level as ScheduledContent;
               if (content != null)
                  changeItem.ItemContentId = content.ContentUniqueId;
            }
            else
            {
               changeItem.Item = level;
               // IsNew chooses the operation: a new level becomes Add, and any other level becomes
               // Update.
               changeItem.Operation = level.IsNew ? ChangeOperation.Add : ChangeOperation.Update;
            }
         }

         changeItem.AuditTableItem = entry;

         return changeItem;
      }

      public AuditEntry AuditTableItem { get; set; }
      public Guid ChannelId { get; set; }
      public Guid CompanyId { get; set; }
      public ExternallyReferencedLevel Item { get; set; }

      public Guid ItemId
      {
         get
         {
            // While Item is set, a value given to the setter is stored but hidden. It shows only
            // once Item is null.
            return (Item == null ? _itemId : Item.UniqueId);
         }
         set
         {
            _itemId = value;
         }
      }

      [XmlIgnore]
      public Type ItemType { get; set; }

      public string ItemName
      {
         get
         {
            return (Item == null ? _itemName : Item.Name);
         }
         set
         {
            _itemName = value;
         }
      }

      public int ItemRowVersion
      {
         get
         {
            return (Item == null ? _itemRowVersion : Item.RowVersion);
         }
         set
         {
            _itemRowVersion = value;
         }
      }

      public Guid ItemContentId { get; set; }
      public ChangeOperation Operation { get; set; }
      public Guid ParentId { get; set; }

      [XmlIgnore]
      public Type ParentType { get; set; }

      public string ParentName { get; set; }
      public Guid PreviousParentId { get; set; }

      [XmlElement("ItemType")]
      public virtual string SerializableItemType
      {
         get
         {
            return (ItemType == null ? null : ItemType.AssemblyQualifiedName);
         }
         set
         {
            // A null value leaves ItemType unchanged instead of clearing it.
            if (value != null)
               ItemType = TypeUtil.GetType(value);
         }
      }

      [XmlElement("ParentType")]
      public virtual string SerializableParentType
      {
         get
         {
            return (ParentType == null ? null : ParentType.AssemblyQualifiedName);
         }
         set
         {
            if (value != null)
               ParentType = TypeUtil.GetType(value);
         }
      }

      private Guid _itemId;
      private int _itemRowVersion;
      private string _itemName;
   }
}
