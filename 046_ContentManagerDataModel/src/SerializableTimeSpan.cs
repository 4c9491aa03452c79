/*
 * Stores a TimeSpan as separate Days, Hours and Minutes properties, and the serializer ignores the
 * TimeSpan property itself.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

[Serializable]
public class SerializableTimeSpan
{
    public SerializableTimeSpan()
    { }

    public SerializableTimeSpan(TimeSpan ts)
    {
        TimeSpan = ts;
    }

    public int Days { get; set; }

    public int Hours { get; set; }

    public int Minutes { get; set; }

    [XmlIgnore]
    public TimeSpan TimeSpan
    {
        get
        {
            // Seconds and smaller units are dropped, so 1 day 2:03:45 round-trips as 1 day
            // 2:03:00.
            return new TimeSpan(Days, Hours, Minutes, 0);
        }

        set
        {
            Days = value.Days;
            Hours = value.Hours;
            Minutes = value.Minutes;
        }
    }
}
