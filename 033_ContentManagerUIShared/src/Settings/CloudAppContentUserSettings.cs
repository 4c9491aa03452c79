/*
 * Per-user cloud app settings keyed by Guid, serializable through the base dictionary; the second
 * constructor fills it from an existing dictionary.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Shared.Settings;

public class CloudAppContentUserSettings : ContentManager.Util.SerializableDictionary<Guid, CloudAppUserSettings>
{
    public CloudAppContentUserSettings()
    {
    }

    public CloudAppContentUserSettings(IDictionary<Guid, CloudAppUserSettings> dict)
        : base(dict)
    {
    }
}
