/*
 * Per-user layout settings keyed by Guid, serializable through the base dictionary; the second
 * constructor fills it from an existing dictionary.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Shared.Settings;

public class LayoutContentUserSettings : ContentManager.Util.SerializableDictionary<Guid, LayoutUserSettings>
{
    public LayoutContentUserSettings()
    {
    }

    public LayoutContentUserSettings(IDictionary<Guid, LayoutUserSettings> dict)
        : base(dict)
    {
    }
}
