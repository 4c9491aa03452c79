/*
 * Holds one jackpot-hit record for XML: an Id, level, machine, timestamp and an integer amount,
 * plus a display string that is derived from that amount.
 */
namespace ContentManager.DataModel.Progressive
{


   using System;
   using System.Xml.Serialization;


   [Serializable()]
   public class JackpotHit
   {
      [XmlIgnore]
      public int MeterNumber
      {
         get { return _meterNumber; }
         set { _meterNumber = value; }
      }
      public string Id
      {
         get { return _id; }
         set { _id = value; }
      }
      public string Level
      {
         get { return _level; }
         set { _level = value; }
      }
      [XmlIgnore]
      public string Value
      {
         get { return _value; }
         set { _value = value; }
      }
      public long Amount
      {
         get { return _amount; }
         set
         {
            _amount = value;
            // Keeps Value in step with Amount, for example 5000 becomes 50.00 in the current
            // culture's currency format. Any value set directly on Value is overwritten the next
            // time Amount is set, including during deserialization.
            _value = (value / 100m).ToString("C");
         }
      }
      public string Machine
      {
         get { return _machine; }
         set { _machine = value; }
      }
      public DateTime TimeStamp
      {
         get { return _timeStamp; }
         set { _timeStamp = value; }
      }

      #region Private Fields

      private int _meterNumber;
      private string _level;
      private string _value;
      private long _amount;
      private string _machine;
      private DateTime _timeStamp;
      /// <summary>
      /// Starts as an empty string rather than null, so Id is non-null until someone assigns null.
      /// </summary>
      private string _id = String.Empty;
      #endregion
   }

}
