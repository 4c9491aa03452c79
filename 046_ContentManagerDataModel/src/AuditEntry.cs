/*
 * Records one audit entry: when it happened, which user acted, which level object it concerns and
 * a message. Setting User or Level copies their id, name and type into flat fields, so the entry
 * can be read and serialized without those objects. Dates are held in UTC and shown in local time,
 * and the level name and text are shortened on read to lengths that can be set per entry.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;

public class AuditEntry
{
    private DateTime _date = DateTime.UtcNow;

    private User _user;
    private Guid _userId;
    private string _userName;
    private string _fullUserName;

    private BaseLevel _level;
    private Guid _levelId;
    private string _levelName;
    private Type _levelType;

    private string _text;
    private int _textLength = 2048;
    private int _levelNameLength = 512;

    public AuditEntry()
    {
    }

    public AuditEntry(User user, BaseLevel level, string text)
    {
        User = user;
        Level = level;
        Text = text;
    }

    public AuditEntry(DateTime date)
        : this()
    {
        // ToUniversalTime treats a DateTime of Unspecified kind as local time before converting
        // it.
        _date = date.ToUniversalTime();
    }

    [XmlIgnore]
    public virtual Int64 Id { get; set; }

    /// <summary>
    /// XmlSerializer needs a public setter, which this protected internal one lacks, so the UTC
    /// value is serialized through SerializableUtcDateTime instead.
    /// </summary>
    [XmlIgnore]
    public virtual DateTime UtcDate
    {
        get
        {
            return _date;
        }

        protected internal set
        {
            _date = value;
        }
    }

    [XmlElement("UtcDate")]
    public virtual DateTime SerializableUtcDateTime
    {
        get
        {
            return UtcDate;
        }

        set
        {
            UtcDate = value;
        }
    }

    public virtual DateTime Date
    {
        get
        {
            return _date.ToLocalTime();
        }
    }

    public virtual User User
    {
        get
        {
            return _user;
        }

        set
        {
            _user = value;
            // A null user sets the copied fields to Guid.Empty and empty strings, so nothing from
            // an earlier user is left behind.
            UserId = value != null ? value.UniqueId : Guid.Empty;
            UserName = value == null ? string.Empty : value.Name;
            FullUserName = value == null ? string.Empty : value.Description;
        }
    }

    public virtual Guid UserId
    {
        get
        {
            return _userId;
        }

        set
        {
            _userId = value;
        }
    }

    public virtual string UserName
    {
        get
        {
            return _userName;
        }

        set
        {
            _userName = value;
        }
    }

    public virtual string FullUserName
    {
        get
        {
            return _fullUserName;
        }

        set
        {
            _fullUserName = value;
        }
    }

    [XmlIgnore]
    public virtual BaseLevel Level
    {
        get
        {
            return _level;
        }

        set
        {
            _level = value;
            LevelId = value != null ? value.UniqueId : Guid.Empty;
            LevelName = value == null ? string.Empty : value.AuditName;
            LevelType = value?.AuditType;
        }
    }

    // For when you want the achieved AuditEntry to know about
    // the _level, but not establish a connection (just names).
    public virtual void SetLevelBasic(BaseLevel level)
    {
        _level = level;
    }

    public virtual Guid LevelId
    {
        get
        {
            return _levelId;
        }

        set
        {
            _levelId = value;
        }
    }

    public virtual string LevelName
    {
        get
        {
            // Truncation happens on read, so the field keeps the full name but anything reading
            // this getter, XmlSerializer included, gets the shortened form.
            return TruncateToLength(_levelName, "...", LevelNameLength);
        }

        set
        {
            _levelName = value;
        }
    }

    [XmlIgnore]
    public virtual Type LevelType
    {
        get
        {
            return _levelType;
        }

        set
        {
            _levelType = value;
        }
    }

    [XmlElement("LevelType")]
    public virtual string SerializableLevelType
    {
        get
        {
            // The assembly-qualified name is written in place of the Type, which XmlSerializer
            // cannot write. A null type is written as null, and a null value on load leaves
            // LevelType as it was.
            return LevelType?.AssemblyQualifiedName;
        }

        set
        {
            if (value != null)
            {
                LevelType = TypeUtil.GetType(value);
            }
        }
    }

    public virtual string Text
    {
        get
        {
            // Shortened text ends in the four characters "...)". With the default length of 2048,
            // a 3000-character message reads as its first 2044 characters plus "...)".
            return TruncateToLength(_text, "...)", TextLength);
        }

        set
        {
            _text = value;
        }
    }

    public virtual int TextLength
    {
        get
        {
            return _textLength;
        }

        set
        {
            _textLength = value;
        }
    }

    public virtual int LevelNameLength
    {
        get
        {
            return _levelNameLength;
        }

        set
        {
            _levelNameLength = value;
        }
    }

    public override string ToString()
    {
        return Level?.ToString() + " " + Date.ToString() + " " + User?.ToString();
    }

    /// <summary>
    /// Returns the input unchanged when it is null or fits. Otherwise it cuts the input so that the
    /// result, trailing characters included, is exactly length long: "abcdefghijkl" with "..." and
    /// length 10 keeps 7 characters and gives "abcdefg...". length must be at least
    /// trailingChars.Length, because StringBuilder.Length cannot be negative.
    /// </summary>
    private static string TruncateToLength(string stringToTruncate, string trailingChars, int length)
    {
        var value = stringToTruncate;

        if (stringToTruncate != null && stringToTruncate.Length > length)
        {
            var sb = new StringBuilder(stringToTruncate);

            sb.Length = length - trailingChars.Length;
            sb.Append(trailingChars);

            value = sb.ToString();
        }

        return value;
    }
}
