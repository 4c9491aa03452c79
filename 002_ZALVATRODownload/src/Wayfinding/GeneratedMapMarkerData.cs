/*
 * A map marker that also carries the Event it was generated from, and that event takes part in
 * equality, hashing and copying on top of the MapMarkerData behaviour. Two markers are equal only
 * when the base fields match and both Sources are null or equal; Assign copies Source through
 * Clone when Cloning is set, otherwise by reference.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZalvaTro.Download.Wayfinding
{
    public class GeneratedMapMarkerData : MapMarkerData
    {
        public Event Source { get; set; }

        public GeneratedMapMarkerData()
        {
        }

        #region Core

        public override bool Equals(object obj)
        {
            var cast = obj as GeneratedMapMarkerData;
            if (null == cast) return false;
            if (!base.Equals(obj)) return false;
            return (null == Source && null == cast.Source)
                   || (null != Source && null != cast.Source && Source.Equals(cast.Source));
        }

        public override int GetHashCode()
        {
            // Source may be null here; this relies on ObjectGetHashCode handling a null argument.
            return base.GetHashCode()
                   ^ EqualsHelpers.ObjectGetHashCode(Source);
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                var cast = (GeneratedMapMarkerData)source;
                Source = Cloning
                    ? Clone(cast.Source)
                    : cast.Source;
            }
        }

        #endregion
    }
}
