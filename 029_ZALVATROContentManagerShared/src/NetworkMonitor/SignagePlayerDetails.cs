/*
 * Turns a player's status record into display strings through a fixed set of named attributes.
 * Each attribute subclass passes its display label to the base constructor, where it becomes Id,
 * and overrides ValueOf to read one value from a PlayerStatusData that may be null. The static
 * constructor builds a single read-only list of instances once, and Attributes() hands that same
 * list to every caller.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    public abstract class SignageStatusAttribute
    {
        private readonly string _id;
        /// <summary>
        /// Filled once by the static constructor and exposed read-only, so callers cannot add or
        /// remove entries.
        /// </summary>
        private static readonly ReadOnlyCollection<SignageStatusAttribute> _atts;
        protected const string TIME_FORMAT_STRING = "h:mm tt";
        protected const string UNKNOWN_VALUE_STRING = "?";

        /// <summary>
        /// Callers may pass null. The two subclasses here handle null differently: one returns
        /// UNKNOWN_VALUE_STRING and the other returns an empty string.
        /// </summary>
        public abstract string ValueOf(PlayerStatusData status);

        public static ReadOnlyCollection<SignageStatusAttribute> Attributes()
        {
            return _atts;
        }

        static SignageStatusAttribute()
        {
            _atts =
                new List<SignageStatusAttribute>
                    {
                    new IdsVersionSignageStatusAttribute(),
                        new PlayerSignageStatusAttribute(),
                        new MachineIdSignageStatusAttribute(),
                        new LastContentPlayedSignageStatusAttribute(),
                        new LastErrorSignageStatusAttribute(),
                        new LicenseSignageStatusAttribute(),
                }.AsReadOnly();
        }

        protected SignageStatusAttribute(string id)
        {
            _id = id;
        }

        public string Id
        {
            get { return _id; }
        }

    }

    /// <summary>
    /// Get the IdsVersion of the player instance.
    /// </summary>
    internal class IdsVersionSignageStatusAttribute : SignageStatusAttribute
    {
        public IdsVersionSignageStatusAttribute() : base("Player version")
        { }

        public override string ValueOf(PlayerStatusData status)
        {
            // A null status yields "?". A non-null status returns Version as it is, even when
            // Version itself is null.
            string result = UNKNOWN_VALUE_STRING;

            if (status != null)
            {
                result = status.Version;
            }

            return result;
        }
    }

    internal class LastContentPlayedSignageStatusAttribute : SignageStatusAttribute
    {
        public LastContentPlayedSignageStatusAttribute() : base("Last content played")
        { }

        public override string ValueOf(PlayerStatusData status)
        {
            string result = string.Empty;

            // Both the record and its date must be present. Otherwise the result stays empty
            // rather than "?".
            if (status != null && status.LastContentPlayedDate != null)
            {
                // The stored time is converted to local time and formatted with the default
                // DateTime formatting of the current culture, giving text like "<local time> -
                // '<content name>'".
                var localTime = status.LastContentPlayedDate.Value.ToLocalTime();
                result = localTime + " - '" + status.LastContentPlayed + "'";
            }
            return result;
        }
    }
}
