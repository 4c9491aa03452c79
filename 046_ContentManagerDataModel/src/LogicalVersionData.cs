/*
 * Describes a versioned entity identified by a GUID. XML sees the enum type only through its
 * string form. Equality and hashing depend on the id alone, and Assign copies version and type
 * after the base copy.
 */
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;

public class LogicalVersionData : BaseLevel
{
    public LogicalVersionData() { }

    public LogicalVersionData(
        System.Guid uniqueId,
        LogicalVersionType type)
    {
        UniqueId = uniqueId;
        EntityType = type;
        // New instances start at version 1.
        Version = 1;
    }

    [XmlIgnore]
    public virtual LogicalVersionType EntityType { get; set; }
    [XmlElement("EntityType")]
    public virtual string SerializableEntityType
    {
        get => EntityType.ToString();
        // Reading gives the enum name; writing converts the string back, with Channel passed to
        // the converter.
        set => EntityType = EnumUtils.Convert(this, value, LogicalVersionType.Channel);
    }

    public virtual long Version { get; set; }

    public override System.Guid UniqueId
    {
        get => base.UniqueId;
        set => base.UniqueId = value;
    }

    public override bool Equals(object? obj)
    {
        if (obj is not LogicalVersionData rhs)
        {
            return false;
        }

        // Version and EntityType are ignored, so entries differing only in those compare equal.
        return rhs.UniqueId == UniqueId;
    }

    public override int GetHashCode()
    {
        return UniqueId.GetHashCode();
    }

    public override string ToString()
    {
        return $"({UniqueId}, {EntityType}, {Version})";
    }

    public override void Assign(object? source)
    {
        // Reference comparison, since the operands are typed as object.
        if (this == source) { return; }
        base.Assign(source);

        // A source of another type throws InvalidCastException here.
        var logicalVersionData = (LogicalVersionData)source!;
        Version = logicalVersionData.Version;
        EntityType = logicalVersionData.EntityType;
    }
}
