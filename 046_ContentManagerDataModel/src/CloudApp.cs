/*
 * Describes a cloud app as a Machine with its own app id, version, notes, thumbnail, publish
 * details and a list of parameter groups. Every setter goes through ProcessChange or
 * ProcessListChange with a readable label. Assign copies one app into another and treats version
 * and publish state differently when cloning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;

[Serializable]
public class CloudApp : Machine
{
    public static readonly string JsonFileName = "CloudApp.json";

    private readonly List<CloudAppGroupInfo> _groups = new List<CloudAppGroupInfo>();

    private Guid _appId;
    private string _version;
    private string _notes;
    private string _thumbnailSource;
    private string _publishVersion;
    private string _publishState;
    private string _publishTarget;

    public CloudApp()
    {
    }

    public virtual Guid AppId
    {
        get
        {
            // An app with no explicit id reports its UniqueId, so AppId is Guid.Empty only when
            // UniqueId is too.
            return _appId == Guid.Empty ? UniqueId : _appId;
        }

        set
        {
            ProcessChange(ref _appId, value, "App ID");
        }
    }

    public virtual string Version
    {
        get
        {
            return _version;
        }

        set
        {
            ProcessChange(ref _version, value, "Version");
        }
    }

    public virtual string Notes
    {
        get
        {
            return _notes;
        }

        set
        {
            ProcessChange(ref _notes, value, "Notes");
        }
    }

    public virtual string ThumbnailSource
    {
        get
        {
            return _thumbnailSource;
        }

        set
        {
            ProcessChange(ref _thumbnailSource, value, "Thumbnail source");
        }
    }

    public virtual string PublishTarget
    {
        get
        {
            return _publishTarget;
        }

        set
        {
            ProcessChange(ref _publishTarget, value, "Publish target");
        }
    }

    [XmlIgnore]
    public virtual IEnumerable<CloudAppGroupInfo> Groups
    {
        get
        {
            return _groups;
        }

        set
        {
            ProcessListChange(_groups, value, "Groups");
        }
    }

    public virtual string PublishVersion
    {
        get
        {
            return _publishVersion;
        }

        set
        {
            ProcessChange(ref _publishVersion, value, "Publish version");
        }
    }

    public virtual string PublishState
    {
        get
        {
            return _publishState;
        }

        set
        {
            ProcessChange(ref _publishState, value, "Publish state");
        }
    }

    [XmlElement("Groups")]
    public virtual CloudAppGroupInfo[] SerializableGroups
    {
        get
        {
            // Returns an array copy, so changes made to the array do not reach the app;
            // XmlSerializer writes the groups from it.
            return Groups.ToArray();
        }

        set
        {
            // This setter fills the list directly and skips ProcessListChange. A null array leaves
            // the app with no groups.
            _groups.Clear();

            if (value != null)
            {
                foreach (var entry in value)
                {
                    _groups.Add(entry);
                }
            }
        }
    }

    public override void Assign(object source)
    {
        // This compares references, because source is typed object, so assigning an app to itself
        // does nothing. source must be a CloudApp for the cast below.
        if (this != source)
        {
            base.Assign(source);

            var rhs = (CloudApp) source;

            // Version and publish details are copied except during an independent clone, so such a
            // clone keeps its own values.
            if (!Cloning || !CloningIndependent)
            {
                Version = rhs.Version;
                PublishVersion = rhs.PublishVersion;
                PublishState = rhs.PublishState;
            }

            Notes = rhs.Notes;
            ThumbnailSource = rhs.ThumbnailSource;
            PublishTarget = rhs.PublishTarget;
            // Cloning gives the copy its own group objects, while a plain assign hands
            // ProcessListChange the source's group instances.
            Groups = Cloning ? CloneEnumerable(rhs.Groups) : rhs.Groups;
        }
    }
}
