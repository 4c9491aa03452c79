/*
 * Keeps, for each content id, the set of ids of scheduled content that refer to it. Sets can be
 * added one id at a time, loaded in bulk or restored from XML. For XML, the dictionary is exposed
 * as a serializable dictionary of arrays, which is rebuilt on every read and turned back into hash
 * sets on write. Lookups never return null, and an id with an empty set counts as having no
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class ScheduledContentReferences
    {
        /// <summary>
        /// The key is the referenced content id and the value is the set of scheduled content ids
        /// that point at it.
        /// </summary>
        private readonly IDictionary<Guid, ISet<Guid>> _scheduledContentReferences = new Dictionary<Guid, ISet<Guid>>();
        
        public void Clear()
        {
            _scheduledContentReferences.Clear();
        }

        public void AddScheduledContentReference(Guid contentId, ISet<Guid> schedContentIds)
        {
            // Copies the caller's set, so later changes to the argument do not reach the stored
            // entry. A repeat id replaces the old set.
            _scheduledContentReferences[contentId] = new HashSet<Guid>(schedContentIds);
        }

        /// <summary>
        /// Returns the stored set itself, so changing it changes this object. An unknown id gets a
        /// new empty set that is not stored.
        /// </summary>
        public ISet<Guid> GetReferencesForContentId(Guid uniqueId)
        {
            ISet<Guid> refIds;
            if (!_scheduledContentReferences.TryGetValue(uniqueId, out refIds))
            {
                refIds = new HashSet<Guid>();
            }
            return refIds;
        }

        public bool HasScheduledContentReferences(Guid uniqueId)
        {
            var result = false;
            ISet<Guid> refs;
            if (_scheduledContentReferences.TryGetValue(uniqueId, out refs))
            {
                // A key that is present with an empty set still counts as having no references.
                result = refs.Count > 0;
            }
            return result;
        }

        public void LoadScheduledContentReferences(IDictionary<Guid, ISet<Guid>> references)
        {
            _scheduledContentReferences.Clear();

            // Unlike AddScheduledContentReference, this stores the caller's set instances as they
            // are, without copying them.
            foreach (var pair in references)
            {
                _scheduledContentReferences[pair.Key] = pair.Value;
            }
        }

        [XmlElement("References")]
        public SerializableDictionary<Guid, Guid[]> SerializableReferences
        {
            get
            {
                // Built fresh on each read, with each set copied to an array.
                var result = new SerializableDictionary<Guid, Guid[]>();
                foreach (var ptr in _scheduledContentReferences)
                {
                    result[ptr.Key] = ptr.Value.ToArray();
                }
                return result;
            }
            set
            {
                // Clears first, so assigning null leaves the object empty.
                _scheduledContentReferences.Clear();
                if (value != null)
                {
                    foreach (var ptr in value)
                    {
                        _scheduledContentReferences[ptr.Key] = new HashSet<Guid>(ptr.Value);
                    }
                }
            }
        }
    }
}
