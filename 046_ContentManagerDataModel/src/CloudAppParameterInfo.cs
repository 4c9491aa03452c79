/*
 * Describes one parameter of a cloud app group: its name, title, description, definition, notes,
 * default value, visibility expression, whether it is required, and its type. Setters go through
 * ProcessChange with a display label. The type is serialized as its enum name, and Equals,
 * GetHashCode and Assign all work over the same content fields.
 */
using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel;

[Serializable]
public class CloudAppParameterInfo : BaseLevel
{
    private string _title;
    private string _description;
    private string _definition;
    private string _notes;
    private string _defaultValue;
    private string _visibilityExpression;
    private bool _isRequired;
    /// <summary>
    /// Because ParameterType carries XmlIgnore, this field is serialized only through
    /// SerializableParameterType.
    /// </summary>
    private PublishParameterType _parameterType;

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

    public virtual string Title
    {
        get
        {
            return _title;
        }

        set
        {
            ProcessChange(ref _title, value, "Title");
        }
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

    public virtual string Definition
    {
        get
        {
            return _definition;
        }

        set
        {
            ProcessChange(ref _definition, value, "Definition");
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

    public virtual string DefaultValue
    {
        get
        {
            return _defaultValue;
        }

        set
        {
            ProcessChange(ref _defaultValue, value, "Default Value");
        }
    }

    public virtual string VisibilityExpression
    {
        get
        {
            return _visibilityExpression;
        }

        set
        {
            ProcessChange(ref _visibilityExpression, value, "Visibility Expression");
        }
    }

    public virtual bool IsRequired
    {
        get
        {
            return _isRequired;
        }

        set
        {
            ProcessChange(ref _isRequired, value, "Is Required");
        }
    }

    [XmlIgnore]
    public virtual PublishParameterType ParameterType
    {
        get
        {
            return _parameterType;
        }

        set
        {
            ProcessChange(ref _parameterType, value, "Parameter Type");
        }
    }

    [XmlElement("ParameterType")]
    public virtual string SerializableParameterType
    {
        get
        {
            // Writes the enum member name, such as "Unknown", rather than its number.
            return ParameterType.ToString();
        }

        set
        {
            // Writes the field directly, so loading from XML does not go through ProcessChange.
            _parameterType = EnumUtils.Convert(this, value, PublishParameterType.Unknown);
        }
    }

    public override bool Equals(object obj)
    {
        var rhs = obj as CloudAppParameterInfo;

        if (rhs == null)
        {
            return false;
        }

        // Null or a different type returns false before the reference check is reached.
        if (this == obj)
        {
            return true;
        }

        // All nine content fields are compared but UniqueId is not, so a copy with a new id still
        // equals the original.
        return
            ZalvaTro.Base.EqualsHelpers.ObjectEquals(Name, rhs.Name)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Title, rhs.Title)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Description, rhs.Description)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Definition, rhs.Definition)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(Notes, rhs.Notes)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(DefaultValue, rhs.DefaultValue)
            && ZalvaTro.Base.EqualsHelpers.ObjectEquals(VisibilityExpression, rhs.VisibilityExpression)
            && IsRequired == rhs.IsRequired
            && ParameterType == rhs.ParameterType;
    }

    public override int GetHashCode()
    {
        // The seven strings are combined in an inner call, and that result is then combined with
        // IsRequired and ParameterType. This covers the same fields that Equals compares, so equal
        // parameters get the same hash.
        return ZalvaTro.Base.HashHelper.GetHashCode
        (
            ZalvaTro.Base.HashHelper.GetHashCode
            (
                Name,
                Title,
                Description,
                Definition,
                Notes,
                DefaultValue,
                VisibilityExpression
            ),
            IsRequired,
            ParameterType
        );
    }

    public override void Assign(object source)
    {
        // This compares references, because source is typed object. source must be a
        // CloudAppParameterInfo for the cast below.
        if (this != source)
        {
            base.Assign(source);

            var rhs = (CloudAppParameterInfo) source;

            // Each value is copied through its public setter, so every copied field goes through
            // ProcessChange just as a direct edit would.
            Title = rhs.Title;
            Description = rhs.Description;
            Definition = rhs.Definition;
            Notes = rhs.Notes;
            DefaultValue = rhs.DefaultValue;
            VisibilityExpression = rhs.VisibilityExpression;

            IsRequired = rhs.IsRequired;
            ParameterType = rhs.ParameterType;
        }
    }
}
