/*
 * Describes one property shown by a property grid: its name, data type, display category,
 * description, default value, editor and converter types, plus extra attributes. Every shorter
 * constructor passes nulls to the full one, where categoryNew defaults to "Unknown". Extra
 * attributes live in a list that is created on first add. IsBrowsable is stored as a
 * BrowsableAttribute in that list, so it flows to the grid along with the other attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ContentManager.UI.Shared.ComponentModel;

public class PropertySpec
{
    /// <summary>
    /// Stays null until the first AddAttribute, so Attributes returns null rather than an empty
    /// sequence.
    /// </summary>
    private List<Attribute>? _attributes;

    public PropertySpec(string name, Type dataType)
        : this(name, dataType, null, null, null, null, null)
    {
    }

    public PropertySpec(string name, Type dataType, string? category)
        : this(name, dataType, category, null, null, null, null)
    {
    }

    public PropertySpec(string name, Type dataType, string? category, string? description)
        : this(name, dataType, category, description, null, null, null)
    {
    }

    public PropertySpec(string name, Type dataType, string? category, string? description, object? defaultValue)
        : this(name, dataType, category, description, defaultValue, null, null)
    {
    }

    public PropertySpec(string name, Type dataType, string? category, string? description, object? defaultValue,
                        Type? editorType)
        : this(name, dataType, category, description, defaultValue, editorType, null)
    {
    }

	public PropertySpec(string name, Type dataType, string? category, string? description, object? defaultValue, Type? editorType, Type? converterType, string categoryNew = "Unknown", Type? editorTypeNew = null, object[]? editorTypeNewArgs = null)
	{
		Name = name;
		DataType = dataType;
		Category = category;
		Description = description;
		DefaultValue = defaultValue;
		EditorType = editorType;
		ConverterType = converterType;
        CategoryNew = categoryNew;
        EditorTypeNew = editorTypeNew;
        EditorTypeNewArgs = editorTypeNewArgs;
	}

    public string? Category { get; }

    public string CategoryNew { get; }

    public Type? ConverterType { get; }

    public object? DefaultValue { get; }

    public string? Description { get; }

    public Type? EditorType { get; }

    public Type? EditorTypeNew { get; }

    /// <summary>
    /// The only settable property; everything else is fixed at construction.
    /// </summary>
    public object[]? EditorTypeNewArgs { get; set; }

    public string Name { get; }

    public Type DataType { get; }

    public IEnumerable<Attribute>? Attributes => _attributes;

    /// <summary>
    /// Appends without checking for an existing attribute of the same type; use SetAttributeByType
    /// to replace one.
    /// </summary>
    public void AddAttribute(Attribute att)
    {
        (_attributes ??= new List<Attribute>()).Add(att);
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and returns the first match or -1 when there
    /// are none or the list is null.
    /// </summary>
    private int GetAttributeIndexByType(Type type)
    {
        if ( _attributes == null )
        {
            return -1;
        }

        for ( var i = 0; i < _attributes.Count; i++ )
        {
            if ( _attributes[i].GetType() == type )
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Replaces the first attribute of exactly that type in place, or appends when none exists.
    /// </summary>
    private void SetAttributeByType(Type type, Attribute attribute)
    {
        var index = GetAttributeIndexByType(type);

        if ( index < 0 )
        {
            AddAttribute(attribute);
        }
        else
        {
            _attributes![index] = attribute;
        }
    }

    /// <summary>
    /// Defaults to true when no BrowsableAttribute has been set.
    /// </summary>
    public bool IsBrowsable
    {
        get
        {
            var index = GetAttributeIndexByType(typeof (BrowsableAttribute));
            if ( index < 0 )
            {
                return true;
            }

            return ((BrowsableAttribute) _attributes![index]).Browsable;
        }
        set
        {
            // Uses the shared Yes and No instances, replacing any earlier browsable setting
            // instead of adding a second one.
            var attribute = value ? BrowsableAttribute.Yes : BrowsableAttribute.No;
            SetAttributeByType(typeof (BrowsableAttribute), attribute);
        }
    }
};
