/*
 * Describes a named group of cloud app parameters with a description, an optional on/off toggle
 * and a list of CloudAppParameterInfo entries. Equality and hashing go by content, not by
 * UniqueId. Assign copies the group's fields and clones the parameters when a clone is under way.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;

[Serializable]
public class CloudAppGroupInfo : BaseLevel
{
    private string _description = string.Empty;
    /// <summary>
    /// null, true and false are three separate states, and Equals treats null and false as
    /// different.
    /// </summary>
    private bool? _onOffToggle;

    private readonly List<CloudAppParameterInfo> _parameters = new List<CloudAppParameterInfo>();

    public override Guid UniqueId
    {
        get
        {
            return base.UniqueId;
        }

        set
        {
            base.UniqueId = value;
        }
    }

    protected override string DefaultName()
    {
        return string.Empty;
    }

    public virtual string Description
    {
        get
        {
            return _description;
        }

        set
        {
            ProcessChange(ref _description, value, "Description");
        }
    }

    public virtual bool? OnOffToggle
    {
        get
        {
            return _onOffToggle;
        }

        set
        {
            ProcessChange(ref _onOffToggle, value, "On/Off Toggle");
        }
    }

    [XmlIgnore]
    public virtual IEnumerable<CloudAppParameterInfo> Parameters
    {
        get
        {
            return _parameters;
        }

        set
        {
            ProcessListChange(_parameters, value, "Parameters");
        }
    }

    [XmlElement("Parameters")]
    public virtual List<CloudAppParameterInfo> SerializableParameters
    {
        // Unlike Parameters, this returns the live list itself, so callers can change it without
        // going through ProcessListChange.
        get
        {
            return _parameters;
        }

        set
        {
            // The list is cleared first, so assigning the getter's own list back here would leave
            // the group empty.
            _parameters.Clear();

            if (value != null)
            {
                foreach (var entry in value)
                {
                    _parameters.Add(entry);
                }
            }
        }
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as CloudAppGroupInfo;

        if (rhs == null)
        {
            return false;
        }

        if (this == obj)
        {
            return true;
        }

        // UniqueId is not compared, so two groups with different ids but equal name, description,
        // toggle and parameters are equal. GetHashCode hashes the same fields so that the two stay
        // consistent.
        return
            ZalvaTro.Base.EqualsHelpers.ObjectEquals(Name, rhs.Name)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Description, rhs.Description)
            && OnOffToggle == rhs.OnOffToggle
            && ZalvaTro.Base.EqualsHelpers.ListEquals(Parameters, rhs.Parameters);
    }

    public override int GetHashCode()
    {
        return ZalvaTro.Base.HashHelper.GetHashCode
        (
            Name,
            Description,
            OnOffToggle,
            ZalvaTro.Base.HashHelper.GetHashCode(Parameters)
        );
    }

    public override void Assign(object source)
    {
        if (this != source)
        {
            base.Assign(source);

            var rhs = (CloudAppGroupInfo) source;

            Description = rhs.Description;
            OnOffToggle = rhs.OnOffToggle;
            Parameters = Cloning ? CloneEnumerable(rhs.Parameters) : rhs.Parameters;
        }
    }
}
