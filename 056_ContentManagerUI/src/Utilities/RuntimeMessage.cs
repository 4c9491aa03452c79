/*
 * Holds a text message and the UTC time it was created, in a form that XmlSerializer can write and
 * read.
 */
using System;
using System.Xml.Serialization;

namespace ContentManager.UI.Utilities;

[Serializable]
public class RuntimeMessage
{
    protected DateTime _when = DateTime.UtcNow;
    protected string _message = string.Empty;

    /// <summary>
    /// Written as an XML attribute rather than as an element.
    /// </summary>
    [XmlAttribute]
    public DateTime When
    {
        get => _when;
        // Assigned times are converted to UTC, so values set here are stored in UTC.
        set => _when = value.ToUniversalTime();
    }

    public string Message
    {
        get => _message;
        set => _message = value;
    }

    public RuntimeMessage()
        : this(string.Empty)
    {
    }

    public RuntimeMessage(string message)
    {
        _message = message;
    }
}
