/*
 * Holds one serializable record of a content play, with its template, region, action and sign
 * status, and hands out transaction ids from one counter shared by all instances under a lock.
 */
using System;

namespace ContentManager.DataModel
{
   [Serializable]
   public class PlayLogItem
   {
      #region Private Static Attributes
      private static long _transactionCounter = 0;
      private static readonly object _lock = new object();
      #endregion


      #region Static Methods

      public static long NewTransactionId()
      {
         lock(_lock)
         {
            // The counter is added to the current UTC ticks so calls within the same tick still
            // differ; e.g. ticks 1000 with counter 0, then 1, give 1000 and 1001.
            return DateTime.UtcNow.Ticks + _transactionCounter++;
         }
      }

      #endregion


      #region Public Attributes

      private DateTime _when;

      public long TransactionId { get; set; }

      public Guid TransactionGuid { get; set; }

      public string ContentId { get; set; } // GUID

      public string ContentName { get; set; }

      public DateTime When
      {
         get { return _when; }
         // Stored as local time.
         set { _when = value.ToLocalTime(); }
      }

      public string TemplateId { get; set; } // GUID

      public string TemplateName { get; set; }

      public string RegionId { get; set; } // GUID

      public string RegionName { get; set; }

      public string Action { get; set; }

      public string SignStatus { get; set; }

      #endregion
   }
}
