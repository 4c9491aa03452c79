/*
 * Holds the current amount for one progressive level, and records the local time whenever that
 * amount is set.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Progressive
{
   [Serializable()]
   public class MeterUpdate
   {

      public string Level
      {
         get { return _level; }
         set { _level = value; }
      }
      public long Amount
      {
         get { return _amount; }
         set
         {
            _amount = value;
            // Runs on every Amount set, including XML deserialization. If a TimeStamp element is
            // read after Amount, the stored value replaces this one.
            _timeStamp = System.DateTime.Now;
         }
      }
      public DateTime TimeStamp
      {
         get { return _timeStamp; }
         set { _timeStamp = value; }
      }

      #region Private Fields
      private string _level;
      private long _amount;
      private DateTime _timeStamp;
      #endregion
   }

}
