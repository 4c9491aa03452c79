/*
 * Player command carrying an access code in the "AccessCode" attribute; it reads as null when
 * unset and is flagged as profile-specific.
 */
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayerCommandSetAccessCode : PlayerCommand
    {
        /// <summary>
        /// Name used for "accessCode" attribute key.
        /// </summary>
        public const string PropertyNameAccessCode = "AccessCode";

        public PlayerCommandSetAccessCode()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="accessCode">code to set.</param>
        public PlayerCommandSetAccessCode(string accessCode)
        {
            // Goes through the property, so a null code still writes the key, with a null value.
            AccessCode = accessCode;
        }

        public virtual string AccessCode
        {
            get
            {
                // TryGetValue leaves accessCode null when the key is missing.
                Attributes.TryGetValue(PropertyNameAccessCode, out string accessCode);
                return accessCode;
            }
            set => Attributes[PropertyNameAccessCode] = value;
        }

        protected override bool IsProfileSpecific => true;
    }
}
