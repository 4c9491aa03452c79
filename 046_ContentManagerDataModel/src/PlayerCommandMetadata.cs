using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

using Util = ContentManager.Util;

#nullable disable
namespace ContentManager.DataModel
{
    /// <summary>
    /// This class holds player command type, attributes and other data.
    /// </summary>
    [Serializable]
    public class PlayerCommandMetadata
    {
        private PlayerCommandType _commandType;

        private IDictionary<string, string> _attributes;

        // Name of command type for serialization.
        private string _commandName;

        /// <summary>
        /// One hour; this is the TimeToLive given to new metadata.
        /// </summary>
        public static readonly TimeSpan DefaultTimeToLive = TimeSpan.FromHours(1);

        public static readonly TimeSpan DefaultInternalTimeToLive = TimeSpan.FromSeconds(10);

        public PlayerCommandMetadata()
            : this(null)
        {
        }

        #region Public props ...

        /// <summary>
        /// Length of time command is valid.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TimeToLive { get; set; } = DefaultTimeToLive;

        /// <summary>
        /// Attributes stay null until assigned, so Clone and the attribute code must allow for
        /// that.
        /// </summary>
        public PlayerCommandMetadata(PlayerCommandType commandType)
        {
            _commandType = commandType;
        }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        [XmlIgnore]
        public PlayerCommandType CommandType
        {
            get => _commandType;
            set => _commandType = value;
        }

        /// <summary>
        /// Gets or sets time to live in ticks.
        /// </summary>
        public virtual long TimeToLiveTicks
        {
            // Serialized form of TimeToLive, which has XmlIgnore; ticks survive a round-trip
            // exactly.
            get => TimeToLive.Ticks;
            set => TimeToLive = TimeSpan.FromTicks(value);
        }

        /// <summary>
        /// Gets or sets attributes.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, string> Attributes
        {
            get => _attributes;
            set => _attributes = value;
        }

        /// <summary>
        /// Gets or sets command type name (for serialization).
        /// </summary>
        public string CommandName
        {
            // The getter reads the command type, and the setter only stores a pending name for
            // FixUpCommandType, so a set value does not show up through the getter until then.
            get => _commandType?.CommandName;
            set => _commandName = value;
        }

        /// <summary>
        /// Associates command type after deserialization.
        /// </summary>
        /// <param name="allTypes">All command types to search.</param>
        public void FixUpCommandType(PlayerCommandType[] allTypes)
        {
            // Must run after deserialization; an empty or missing name leaves CommandType null.
            _commandType = string.IsNullOrEmpty(_commandName) ? null : PlayerCommand.FindType(allTypes, _commandName);

            // Cleared so a later fix-up without a new name gives a null type.
            _commandName = null;
        }

        /// <summary>
        /// Gets or sets serializable attributes since standard dictionary is not serializable.
        /// </summary>
        [XmlElement("Attributes")]
        public virtual SerializableDictionary<string, string> SerializableAttributes
        {
            get
            {
                if (_attributes == null)
                {
                    return null;
                }

                // Returns a fresh copy on each get, so changes to the returned dictionary are
                // lost.
                var attr = new SerializableDictionary<string, string>();
                foreach (var pair in _attributes)
                {
                    attr.Add(pair.Key, pair.Value);
                }

                return attr;
            }
            // Rebuilt with Event.Comparer, so key matching after deserialization follows that
            // comparer.
            set =>
                _attributes = value == null
                    ? null
                    : new Dictionary<string, string>(value, Event.Comparer);
        }

        /// <summary>
        /// Gets command type description.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                if (_commandType != null)
                {
                    return _commandType.Description;
                }

                return "<none>";
            }
        }

        #endregion

        /// <summary>
        /// Creates the appropriate PlayerCommand sub-class instance.
        /// </summary>
        /// <returns>PlayerCommand subclass instance.</returns>
        public PlayerCommand CreateCommand()
        {
            // Throws NullReferenceException if CommandType is null, for example after a failed
            // fix-up.
            return PlayerCommand.CreatePlayerCommand(
                _commandType.CommandName, TimeToLive, _attributes, false);
        }

        /// <summary>
        /// Does a deep clone of metadata.
        /// </summary>
        /// <returns>Cloned metadata.</returns>
        public PlayerCommandMetadata Clone()
        {
            // The copy shares the CommandType instance; only the attribute dictionary is
            // duplicated. Null Attributes stay null.
            return
                new PlayerCommandMetadata(CommandType)
                {
                    TimeToLive = TimeToLive,
                    Attributes = Attributes == null
                        ? null
                        : new Dictionary<string, string>(Attributes, Event.Comparer)
                };
        }
    }
}
