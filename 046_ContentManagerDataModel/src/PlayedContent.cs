using ZalvaTro.Base;
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Record of one played item: the id, the content's unique id and name, and the UTC time it was
    /// played.
    /// </summary>
    [Serializable]
    public class PlayedContent
    {
        public int Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public string UniqueId
        {
            get
            {
                return _uniqueId;
            }

            set
            {
                _uniqueId = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        private int _id;
        private string _uniqueId;
        private string _name;

        public void SetContent(Content c)
        {
            // The content is copied as text so the record does not keep a reference to it; a null
            // c throws NullReferenceException.
            UniqueId = c.UniqueId.ToString();
            Name = c.Name;
        }

        /// <summary>
        /// Gets or sets the occurrence in UTC.
        /// </summary>
        public DateTime When
        {
            get
            {
                return _when;
            }
            set
            {
                // Normalised to UTC on write; a value whose Kind is Unspecified is treated as
                // local time by ToUniversalTime.
                _when = value.ToUniversalTime();
            }
        }

        /// <summary>
        /// Returns the hashcode generated using fields that are equated for this instance of PlayedContent
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares.
            return HashHelper.GetHashCode(_id, _uniqueId, _name, _when);
        }

        /// <summary>
        /// Returns true if both this instance and the parameter are 
        /// both PlayedContent 
        /// and both:
        /// - have the same type information
        /// and
        /// - are null
        /// or
        /// - have the same Id
        /// - have the same UniqueId
        /// - have the same Name
        /// - have the same When
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            PlayedContent pc = obj as PlayedContent;
            return pc != null && Equals(this, pc);
        }

        public static bool Equals(PlayedContent pc1, PlayedContent pc2)
        {
            if (pc1 != null && pc2 != null)
            {
                // The strings are compared with the current culture, so the result can differ
                // between machines; When is compared to the exact tick.
                return pc1.Id == pc2.Id
                    && Text.StringsMatch(pc1.UniqueId, pc2.UniqueId, StringComparison.CurrentCulture)
                    && Text.StringsMatch(pc1.Name, pc2.Name, StringComparison.CurrentCulture)
                    && pc1.When == pc2.When;
            }
            // Two nulls count as equal; a single null does not.
            return pc1 == null && pc2 == null;
        }

        /// <summary>
        /// Defaults to the time of creation, already in UTC.
        /// </summary>
        private DateTime _when = DateTime.UtcNow;


    }
}
