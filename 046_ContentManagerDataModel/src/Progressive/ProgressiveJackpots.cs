/*
 * Gathers meter updates, jackpot hits and jackpot clears into one object. Code works with each
 * list as an IList, while XML sees it as an array. FindMeterUpdate and FindJackpotHit scan their
 * list in order and return the first entry that matches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Progressive
{
   [Serializable()]
   public class ProgressiveJackpots
   {
      [XmlIgnore]
      public DateTime RetrievalTime
      {
         // Set to local DateTime.Now when the object is constructed. The property is XmlIgnore and
         // has no setter, so a deserialized instance reports the time it was created.
         get { return _retrievalTime; }
      }

      [XmlIgnore]
      public virtual IList<MeterUpdate> MeterUpdates
      {
         get { return _meterUpdates; }
         set { _meterUpdates = value; }
      }
      [XmlArray("MeterUpdates")]
      public virtual MeterUpdate[] SerializableMeterUpdates
      {
         // XmlSerializer cannot handle interface-typed lists, so these array wrappers copy the
         // data in both directions. Editing the returned array leaves the list unchanged, and
         // setting the property replaces the list with a new List.
         get { return new List<MeterUpdate>(MeterUpdates).ToArray(); }
         set { MeterUpdates = new List<MeterUpdate>(value); }
      }


      [XmlIgnore]
      public virtual IList<JackpotHit> JackpotHits
      {
         get { return _jackpotHits; }
         set { _jackpotHits = value; }
      }
      [XmlArray("JackpotHits")]
      public virtual JackpotHit[] SerializableJackpotHits
      {
         get { return new List<JackpotHit>(JackpotHits).ToArray(); }
         set { JackpotHits = new List<JackpotHit>(value); }
      }


      [XmlIgnore]
      public virtual IList<JackpotClear> JackpotClears
      {
         get { return _jackpotClears; }
         set { _jackpotClears = value; }
      }
      [XmlArray("JackpotClears")]
      public virtual JackpotClear[] SerializableJackpotClears
      {
         get { return new List<JackpotClear>(JackpotClears).ToArray(); }
         set { JackpotClears = new List<JackpotClear>(value); }
      }

      public MeterUpdate? FindMeterUpdate(string level)
      {
         // Compares Level using ordinal string equality. Returns the first match, or null when no
         // entry matches.
         MeterUpdate? result = null;
         foreach (MeterUpdate mu in _meterUpdates)
         {
            if (mu.Level == level)
            {
               result = mu;
               break;
            }
         }
         return result;
      }

      public JackpotHit? FindJackpotHit(string level)
      {
         JackpotHit? result = null;
         foreach (JackpotHit jp in _jackpotHits)
         {
            // The argument is compared with each hit's Id, not its Level. The first match wins,
            // and the result is null if nothing matches.
            if (jp.Id == level)
            {
               result = jp;
               break;
            }
         }
         return result;
      }
      #region Private Fields
      private IList<MeterUpdate> _meterUpdates = new List<MeterUpdate>();
      private readonly DateTime _retrievalTime = DateTime.Now;
      private IList<JackpotHit> _jackpotHits = new List<JackpotHit>();
      private IList<JackpotClear> _jackpotClears = new List<JackpotClear>();

      #endregion
   }

}
