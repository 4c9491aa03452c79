/*
 * Lets a property grid show an IPropertySpecCollection's property specs as if they were real
 * properties. The provider wraps the type's default provider and, for a non-null instance, returns
 * a type descriptor built from that instance's PropertySpecs. Each spec becomes a
 * PropertySpecDescriptor whose get and set calls go back to the instance by spec name, so for a
 * CustomDescriptor they raise ValueRequested and ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Shared.ComponentModel;

public class PropertySpecCollectionTypeDescriptionProvider<T> : TypeDescriptionProvider
    where T : IPropertySpecCollection
{
    /// <summary>
    /// Static per closed generic type, so each T captures its own default provider once.
    /// </summary>
    private static readonly TypeDescriptionProvider defaultTypeProvider = TypeDescriptor.GetProvider(typeof(T));

    public PropertySpecCollectionTypeDescriptionProvider()
        : base(defaultTypeProvider)
    {
    }

    public override System.ComponentModel.ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object? instance)
    {
        var td = base.GetTypeDescriptor(objectType, instance);

        // Without an instance only the type's default description is available, since the specs
        // belong to an instance.
        if ( instance != null )
        {
            // Throws InvalidCastException if the instance does not implement the interface.
            return new PropertySpecCollectionTypeDescriptor(td, (IPropertySpecCollection) instance);
        }
        return td;
    }
};

public class PropertySpecCollectionTypeDescriptor : CustomTypeDescriptor
{
    /// <summary>
    /// Built once from PropertySpecs at construction; later spec changes need a new type
    /// descriptor.
    /// </summary>
    private readonly PropertyDescriptorCollection _properties;

    public PropertySpecCollectionTypeDescriptor(ICustomTypeDescriptor parent, IPropertySpecCollection instance)
        : base(parent)
    {
        var collection = instance.PropertySpecs.Select(spec => new PropertySpecDescriptor(spec))
                                               .ToArray();

        _properties = new PropertyDescriptorCollection(collection);
    }

    public override PropertyDescriptorCollection GetProperties()
    {
        return GetProperties(Array.Empty<Attribute>());
    }

    /// <summary>
    /// Returns the same snapshot for any filter, including browsable filters.
    /// </summary>
    public override PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
    {
        return _properties;
    }
};

public class PropertySpecDescriptor : PropertyDescriptor
{
    private readonly PropertySpec _spec;

    public PropertySpecDescriptor(PropertySpec spec)
        : base(spec.Name, AttrsForPropertySpec(spec))
    {
        _spec = spec;
    }

    /// <summary>
    /// Maps spec fields to component-model attributes in this order: category, description, editor,
    /// converter, then the spec's own attributes. Null fields add nothing.
    /// </summary>
    private static Attribute[] AttrsForPropertySpec(PropertySpec spec)
    {
        var attributes = new List<Attribute>();

        if ( spec.Category != null )
        {
            attributes.Add(new CategoryAttribute(spec.Category));
        }

        if ( spec.Description != null )
        {
            attributes.Add(new DescriptionAttribute(spec.Description));
        }

        if ( spec.EditorType != null )
        {
            // Registers the editor against the UITypeEditor base type by its assembly-qualified
            // name.
            attributes.Add(new EditorAttribute(spec.EditorType.AssemblyQualifiedName!,
                                               "System.Drawing.Design.UITypeEditor, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
        }

        if ( spec.ConverterType != null )
        {
            attributes.Add(new TypeConverterAttribute(spec.ConverterType));
        }

        var en = spec.Attributes;
        if ( en != null )
        {
            attributes.AddRange(en);
        }

        return attributes.ToArray();
    }

    public override Type ComponentType
    {
        get { return _spec.GetType(); }
    }

    public override bool IsReadOnly
    {
        // True only when the spec added ReadOnlyAttribute.Yes among its own attributes.
        get { return Attributes.Matches(ReadOnlyAttribute.Yes); }
    }

    public override Type PropertyType
    {
        get { return _spec.DataType; }
    }

    public override bool CanResetValue(object component)
    {
        // False when there is no default. With default 5: current 5 gives false, current 7 gives
        // true.
        return _spec.DefaultValue != null && !object.Equals(GetValue(component), _spec.DefaultValue);
    }

    public override object? GetValue(object? component)
    {
        // Looks the value up by spec name on the component, which must implement
        // IPropertySpecCollection.
        return ((IPropertySpecCollection) component!).GetValue(_spec.Name);
    }

    public override void ResetValue(object component)
    {
        // Assigns the default through SetValue, so it is reported the same way as a user edit.
        SetValue(component, _spec.DefaultValue);
    }

    public override void SetValue(object? component, object? value)
    {
        ((IPropertySpecCollection) component!).SetValue(_spec.Name, value);
    }

    public override bool ShouldSerializeValue(object component)
    {
        var value = GetValue(component);

        // Default null and value null gives false, default null and value 3 gives true, default 3
        // and value 3 gives false, and default 3 and value null gives true.
        return ((_spec.DefaultValue != null) || (value != null)) && (value == null || !value.Equals(_spec.DefaultValue));
    }
};
