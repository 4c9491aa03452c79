/*
 * Serializes a DateTime as its 24-hour time of day, for example 14:05:09.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ContentManager.DataModel.Serialization
{
    class TimeOfDayConverter : CustomDateTimeConverter
    {
        public TimeOfDayConverter() : base("HH:mm:ss"){ }
    }
}
