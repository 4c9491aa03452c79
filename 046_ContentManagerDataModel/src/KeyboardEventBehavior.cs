/*
 * A click behavior that describes a keyboard event by a key type (CUSTOM or one of three modifier
 * keys) and a free-text event key. It holds no playlist or content ids, so copying between
 * playlists and content deletion leave it unchanged. Every textual form is the fixed text
 * "Keyboard event". The key type goes to XML as a string, with CUSTOM passed to EnumUtils.Convert
 * as the fallback.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class KeyboardEventBehavior : InteractiveClickBehavior
    {
        public enum KeyType
        {
            CUSTOM,
            SHIFT,
            CTRL,
            ALT
        };

        #region Private Members

        private string _eventKey = string.Empty;
        private KeyType _typeOfKey;

        #endregion

        #region CTORs

        public KeyboardEventBehavior()
        {
        }

        #endregion

        /// <summary>
        /// Always returns true, because nothing in this behavior points into a playlist, so it is
        /// always allowed to be copied.
        /// </summary>
        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, 
                                              Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            return true;
        }


        #region Public Properties

        [XmlIgnore]
        [ExternalProperty("property_keyType")]
        public virtual KeyType TypeOfKey
        {
            get{return _typeOfKey;}
            set
            {
                ProcessChange(ref _typeOfKey, value, "Key type");
            }
        }

        [XmlElement("TypeOfKey")]
        public virtual string SerializableTypeOfKey
        {
            get { return TypeOfKey.ToString(); }
            set { _typeOfKey = EnumUtils.Convert(this, value, KeyType.CUSTOM); }
        }

        [ExternalProperty("property_eventKey")]
        public virtual string EventKey
        {
            get{return _eventKey;} 
            set{ProcessChange(ref _eventKey, value, "Event key");} 
        }

        #endregion

        #region Base Class Overrides

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                KeyboardEventBehavior behavior = (KeyboardEventBehavior)source;

                EventKey = behavior.EventKey;
                TypeOfKey = behavior.TypeOfKey;
            }
        }
        /// <summary>
        /// Ignores contentId and always returns true, which under the base contract means the
        /// behavior is kept rather than removed.
        /// </summary>
        public override bool DeleteContent(string contentId)
        {
            return true;
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            return ToString();
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            return ToString();
        }

        public override string ToString()
        {
            return "Keyboard event";
        }

        /// <summary>
        /// base.Equals already rejects objects of a different runtime type, so this cast cannot
        /// fail. After that, the key type and the event key must both match, and the key is
        /// compared as an ordinal string.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var behavior = (KeyboardEventBehavior)obj;
            if (TypeOfKey != behavior.TypeOfKey)
                return false;
            if (EventKey != behavior.EventKey)
                return false;

            return true;
        }

        /// <summary>
        /// Hashes only the runtime type. This stays consistent with Equals, because objects that
        /// compare equal always share a type.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
        #endregion

        
    }
}
