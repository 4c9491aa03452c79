
namespace ContentManager.DataModel
{
    /// <summary>
    /// An exchange calendar data format instance is a specification describing the format of an
    /// exchange calendar data source.
    /// </summary>
    [ExternalProperty(120)]
    public class ExchangeCalendarDataFormat : DataFormat
    {
        /// <summary>
        /// Has no settings of its own and keeps the inherited Equals and GetHashCode.
        /// </summary>
        public ExchangeCalendarDataFormat()
        {
        }
    }
}
