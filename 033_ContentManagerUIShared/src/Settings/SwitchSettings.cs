/*
 * A serializable map from a string key to an on or off flag, used for expander open states. The
 * first two constructors defer to the base dictionary, and the protected one is the serialization
 * constructor signature.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ContentManager.UI.Shared.Settings;

#pragma warning disable S2455

[Serializable]
public class SwitchSettings : ContentManager.Util.SerializableDictionary<string, bool>
{
    public SwitchSettings()
    {
    }

    public SwitchSettings(IDictionary<string, bool> dict)
        : base(dict)
    {
    }
    
    protected SwitchSettings(SerializationInfo serializationInfo, StreamingContext streamingContext)
    {
    }
}

#pragma warning restore S2455
