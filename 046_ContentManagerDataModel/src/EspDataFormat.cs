
namespace ContentManager.DataModel
{
    /// <summary>
    /// An ESP data format instance is a specification describing the format of an
    /// ESPform-specific data source (not VDI formatted ESPform).
    /// </summary>
    [ExternalProperty(200)]
    public class EspDataFormat : DataFormat
    {
        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A short string representation of this instance.</returns>
        public override string ToString()
        {
            return "ESP data";
        }

        public override bool Equals(object that)
        {
            // Any two ESP formats are equal since the class carries no settings.
            return that is EspDataFormat;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
