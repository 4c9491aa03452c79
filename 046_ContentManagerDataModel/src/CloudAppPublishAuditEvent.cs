/*
 * Records one publish of a cloud app version: who published it, when and where, with what
 * comments, and as which PublishType.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel;

public class CloudAppPublishAuditEvent
{
    [XmlIgnore]
    public virtual Int64 Id { get; set; }

    public virtual Guid AppId { get; set; }

    public virtual string Version { get; set; }

    public virtual PublishType VersionType { get; set; }

    public virtual string Comments { get; set; }

    public virtual string Location { get; set; }

    public virtual Guid UserId { get; set; }

    public virtual DateTime WhenUtc { get; set; }

    public override bool Equals(object obj)
    {
        var rhs = obj as CloudAppPublishAuditEvent;

        if (rhs == null)
        {
            return false;
        }

        if (this == obj)
        {
            return true;
        }

        // Identity is AppId plus Version only, so two events for the same app version are equal
        // whatever their user, time or comments. GetHashCode uses the same pair.
        return AppId == rhs.AppId && EqualsHelpers.ObjectEquals(Version, rhs.Version);
    }

    public override int GetHashCode()
    {
        return HashHelper.GetHashCode(AppId, Version);
    }
}
