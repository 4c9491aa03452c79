/*
 * Combines several descriptors into one set of properties for editing them together. The property
 * set contains only the specs whose names appear in every added descriptor, minus any ignored
 * names. It is computed lazily from the PropertySpecs getter and cached until Add, Remove or Clear
 * actually changes the list. Values are not read from the combined descriptors here; they go
 * through the inherited ValueRequested and ValueChanged events.
 */
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Shared.ComponentModel;

/// <summary>
/// Provides custom property <see cref="PropertySpec"/> descriptions to for a multiple-type property descriptor.
/// </summary>
[TypeDescriptionProvider(typeof(PropertySpecCollectionTypeDescriptionProvider<MultipleFieldDescriptor>))]
public class MultipleFieldDescriptor : CustomDescriptor
{
    private readonly List<CustomDescriptor> _descriptors = new();

    private PropertySpec[]? _specs;
    /// <summary>
    /// Starts true so the first read of PropertySpecs builds the array even when no descriptor was
    /// added.
    /// </summary>
    private bool _descriptorListChanged = true;

    public MultipleFieldDescriptor(IPlayerContext context)
    :base(context)
    {}

    public List<string>? IgnorePropertyNames { get; set; }

    /// <summary>
    /// A descriptor already in the list, by List.Contains equality, is ignored and does not force a
    /// rebuild.
    /// </summary>
    public void Add(CustomDescriptor desc)
    {
        if ( !_descriptors.Contains(desc) )
        {
            _descriptors.Add(desc);
            _descriptorListChanged = true;
        }
    }

    public void Remove(CustomDescriptor desc)
    {
        if ( _descriptors.Contains(desc) )
        {
            _descriptors.Remove(desc);
            _descriptorListChanged = true;
        }
    }

    public void Clear()
    {
        if ( _descriptors.Count > 0 )
        {
            _descriptors.Clear();
            _descriptorListChanged = true;
        }
    }

    /// <summary>
    /// The cache is rebuilt only when the descriptor list changed, so assigning IgnorePropertyNames
    /// afterwards does not by itself refresh an array already built.
    /// </summary>
    public override IEnumerable<PropertySpec> PropertySpecs
    {
        get
        {
            if ( _descriptorListChanged )
            {
                _descriptorListChanged = false;
                CreatePropertySpecs();
            }
            return _specs!;
        }
    }

    private void CreatePropertySpecs()
    {
        var specs = new List<PropertySpec>();

        // With no descriptors the result is an empty array, not null.
        if ( _descriptors.Count > 0 && _descriptors[0].PropertySpecs != null )
        {
            // initialize property-spec listing from the first descriptor's spec list.
            specs.AddRange(_descriptors[0].PropertySpecs);

            // remove any spec from the listing that doesn't exist in any of the other descriptors' spec lists
            // by name.
            foreach (var desc in _descriptors)
            {
                // Order and instances come from the first descriptor. For example, first has A, B,
                // C and second has A, C: B is missing from the second, so the result is A, C.
                if ( specs.Count > 0 )
                {
                    var missingSpecs = specs
                        .Where(p => desc.PropertySpecs.All(p2 => p2.Name != p.Name))
                        .ToArray();
                    foreach (var missingSpec in missingSpecs)
                    {
                        // Removes every spec sharing that name, so duplicate names in the first
                        // list are dropped together.
                        specs.RemoveAll(p => p.Name == missingSpec.Name);
                    }
                }
            }
        }

        // Name filtering runs after the intersection and uses exact, case-sensitive list matching.
        if ( IgnorePropertyNames is { Count: > 0 } )
        {
            specs = specs.Where(s => !IgnorePropertyNames.Contains(s.Name)).ToList();
        }

        _specs = specs.ToArray();
    }
}
