
namespace ContentManager.DataModel
{
    /// <summary>
    /// A daylight data format instance is a specification describing the format of a data source
    /// that is to be connected to and managed with daylight functionality of the player.
    /// </summary>
    [ExternalProperty(170)]
    public class DaylightDataFormat : DataFormat
    {
        public override string ToString()
        {
            return "Daylight data";
        }

        public override bool Equals(object that)
        {
            // All instances count as equal because the type has no settings; GetHashCode must stay
            // consistent with this.
            return that is DaylightDataFormat;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
