/*
 * Player command carrying a reader ID, stored as a string under the "ReaderId" attribute key. The
 * getter returns null when the key is missing, and the command reports itself as profile-specific.
 */
using ContentManager.Util;
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    [Serializable]
    public class PlayerCommandSendReaderId : PlayerCommand
    {
        /// <summary>
        /// Name used for "reader_id" attribute key.
        /// </summary>
        public const string PropertyNameReaderId = "ReaderId";

        #region Constructors and Destructors ...

        /// <summary>
        /// Constructor
        /// </summary>
        public PlayerCommandSendReaderId()
        {

        }

        #endregion

        #region Public props ...

        /// <summary>
        /// Gets or sets reader id.
        /// </summary>
        public string ReaderId
        {
            get
            {
                Attributes.TryGetValue(PropertyNameReaderId, out string readerId);
                return readerId;
            }
            // Assigning null stores a null value under the key rather than removing it, so the key
            // stays present.
            set => Attributes[PropertyNameReaderId] = value;
        }
        protected override bool IsProfileSpecific => true;

        #endregion
    }
}
