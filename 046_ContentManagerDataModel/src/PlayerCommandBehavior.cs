/*
 * Represents a click behavior that runs a named player command, holding a command class name, a
 * remote flag and optional remote properties. IsRemote and RemoteProperties setters go through the
 * inherited ProcessChange with a label text, while CommandClassName is stored directly after a
 * length check. The two ToString overloads that take arguments return the same text as the plain
 * ToString. Assign and Equals cover the same three fields before deferring to the base class.
 * AdjustReferences and DeleteContent leave the behavior unchanged and return true.
 */
using System;
using System.Linq;
using ContentManager.Util;
using System.Xml.Serialization;

using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements Player Commands as behaviors
    /// </summary>
    [Serializable]
    public class PlayerCommandBehavior : InteractiveClickBehavior
    {
        /// <summary>
        /// ToString strips this from the front of the class name, so "PlayerCommandReboot" (prefix
        /// length 13) is shown as 'Reboot'.
        /// </summary>
        public static readonly string PlayerCommandPrefix = "PlayerCommand";

        // The Full Qualified (Namespace + Class) name to identify the command class
        private string _commandClassName;

        // Internal storage for remote flag
        private bool _isRemote;

        // Properties for remote device where command is executed
        private InteractiveBehaviorRemoteProperties   _remoteProperties;

        #region Constructors and Destructors ...

        public PlayerCommandBehavior()
        {
        }


        #endregion

        #region Public methods ...

        public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
        {
            return true;
        }

        #endregion

        #region Public props ...

        [ExternalProperty("property_commandClassName")]
        public virtual string CommandClassName
        {
            get => _commandClassName;
            // A 100-character name passes and a 101-character one throws; null passes the check
            // and clears the name.
            set
            {
                // Note: name is maintained in DB as VARCHAR(100), so limit it to 100 chars to fit.
                if (value != null && value.Length > 100)
                {
                    throw new ArgumentException("Class name length must be less than or equal to 100 characters.");
                }

                _commandClassName = value;
            }
        }

        public virtual bool IsRemote
        {
            get => _isRemote;
            // Routed through the inherited ProcessChange, unlike CommandClassName, which is
            // assigned directly.
            set => ProcessChange(ref _isRemote, value, "Is sent over multicast");
        }

        public virtual InteractiveBehaviorRemoteProperties RemoteProperties
        {
            get => _remoteProperties;
            set => ProcessChange(ref _remoteProperties, value, "Remote properties");
        }

        #endregion

        #region IDataExport Members ...

        #region To String

        public override string ToString()
        {
            string textToShow = "Execute command ";
            string commandClassName = _commandClassName;

            if (string.IsNullOrEmpty(commandClassName))
            {
                textToShow += "<none>";
            }
            else
            {
                // Show without prefix
                if (commandClassName.StartsWith(PlayerCommandPrefix))
                    commandClassName = commandClassName.Substring(PlayerCommandPrefix.Length);

                textToShow += $"'{commandClassName}'";

                // Show parameters if any passed
                if (Arguments?.Pairs != null && Arguments.Pairs.Count > 0)
                    textToShow += $": {Arguments?.ToString()}";
            }

            return textToShow;
        }

        public override string ToString(IDataLookupHelper dataHelper)
        {
            return ToString();
        }

        public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
        {
            return ToString();
        }

        #endregion

        /// <summary>
        /// Copy data from another object
        /// </summary>
        /// <param name="source"></param>
        public override void Assign(object source)
        {
            // Self-assignment is skipped; a non-null source of another type makes the cast throw
            // InvalidCastException.
            if (ReferenceEquals(this, source) == false)
            {
                PlayerCommandBehavior sourceBehavior = (PlayerCommandBehavior)source;

                // Copies through the property setters, so the 100-character check and
                // ProcessChange apply to the copied values.
                CommandClassName = sourceBehavior.CommandClassName;
                IsRemote = sourceBehavior.IsRemote;
                // Takes a Clone() of the source's remote properties instead of the same reference;
                // a null value stays null.
                RemoteProperties = (InteractiveBehaviorRemoteProperties)sourceBehavior.RemoteProperties?.Clone();

                base.Assign(sourceBehavior);
            }
        }

        /// <summary>
        /// Delete a content Id. This behavior holds no content references, so there is nothing to remove.
        /// </summary>
        /// <param name="contentId">the content id to delete</param>
        /// <returns>always true</returns>
        public override bool DeleteContent(string contentId)
        {
            return true;
        }

        #endregion

        #region Implemented for testing...

        public override bool Equals(object obj)
        {
            // Base equality must hold first; only then are the command name, remote flag and
            // remote properties compared.
            if (!base.Equals(obj))
            {
                return false;
            }

            var c = obj as PlayerCommandBehavior;
            return
                c != null
                && CommandClassName == c.CommandClassName
                && IsRemote == c.IsRemote
                && ZalvaTro.Base.EqualsHelpers.ObjectEquals<InteractiveBehaviorRemoteProperties>(RemoteProperties, c.RemoteProperties);
        }

        /// <summary>
        /// Depends only on the runtime type, not on the mutable fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        #endregion
    }
}
