/*
 * Lets the user pick an effect type and edit its attributes, and keeps a live Effect built from
 * the current choice. Choosing metadata rebuilds the EffectAttributes list from that metadata's
 * attribute hints, filled with defaults, then rebuilds SelectedEffect. GetSelectedEffectData and
 * SetSelectedEffectData convert the choice to and from a name plus a key-to-model-value
 * dictionary. They go through ModelValue, so opacity crosses as a fraction. Edits to individual
 * attributes do not rebuild SelectedEffect by themselves; only this setter and
 * SetSelectedEffectData do.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Effects;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Effects;

public class EffectChooserViewModel : MvvmViewModelBase
{
    private Effect _selectedEffect;
    private EffectMetadata _selectedEffectMetadata = EffectMetadata.None;

    public EffectChooserViewModel()
    {
        EffectAttributes = new ObservableCollection<EffectAttribute>();
    }

    public IEnumerable<EffectMetadata> AllMetadata
    {
        get { return EffectMetadata.All; }
    }

    public EffectMetadata SelectedEffectMetadata
    {
        get { return _selectedEffectMetadata; }
        set
        {
            _selectedEffectMetadata = value;

            // The list is cleared even when value is null or has no hints, leaving no attributes.
            EffectAttributes.Clear();

            if (value is not null && value.AttributeHints is not null)
            {
                foreach (var kvp in value.AttributeHints)
                {
                    var attrib = new EffectAttribute { Key = kvp.Key, Hint = kvp.Value };
                    attrib.SetDefaultValue(value);
                    EffectAttributes.Add(attrib);
                }
            }
            UpdateSelectedEffect();
            OnPropertyChanged("SelectedEffectMetadata");
        }
    }

    public Effect SelectedEffect
    {
        get { return _selectedEffect; }
    }

    public ObservableCollection<EffectAttribute> EffectAttributes { get; set; }

    public void GetSelectedEffectData(out string name, out IDictionary<string, string> attributes)
    {
        var metadata = SelectedEffectMetadata;
        // Null metadata, or the None entry matched by name ignoring case, yields a null name and
        // null attributes. EffectFromData receives them as they are, and FontDialogResult treats a
        // null name as no effect.
        if (metadata is null ||
            string.Equals(metadata.Name, EffectMetadata.None.Name, StringComparison.CurrentCultureIgnoreCase))
        {
            name = null;
            attributes = null;
            return;
        }

        name = metadata.Name;

        if (EffectAttributes is null)
        {
            attributes = null;
            return;
        }
        else
        {
            attributes = new Dictionary<string, string>();
            foreach (var attr in EffectAttributes)
            {
                // Indexer assignment, so a duplicate key keeps the value of the last attribute
                // with that key.
                attributes[attr.Key] = attr.ModelValue;
            }
        }
    }

    public void SetSelectedEffectData(string name, IDictionary<string, string> attributes)
    {
        // An unknown name falls back to EffectMetadata.None, which clears the attribute list; the
        // supplied attributes then match no key and are skipped.
        var metadata =
            AllMetadata.FirstOrDefault(m => string.Equals(m.Name, name,
                    StringComparison.CurrentCultureIgnoreCase))
             ?? EffectMetadata.None;

        SelectedEffectMetadata = metadata;

        // Runs after the metadata setter has filled in defaults, so only keys the metadata knows
        // are overwritten and the rest keep their defaults. TryGetAttributeIndex matches keys
        // case-sensitively and ordinally.
        foreach (var attr in attributes)
        {
            int index;
            if (EffectAttributes is not null && TryGetAttributeIndex(attr.Key, out index))
            {
                EffectAttributes[index].Key = attr.Key;
                EffectAttributes[index].ModelValue = attr.Value;
            }
        }

        // Rebuilt a second time because the setter above built the effect from default values.
        UpdateSelectedEffect();
    }

    private bool TryGetAttributeIndex(string key, out int result)
    {
        result = -1;

        int i = 0;
        foreach (var attr in EffectAttributes)
        {
            if (string.Equals(key, attr.Key))
            {
                result = i;
                break;
            }

            i++;
        }

        return result >= 0;
    }

    private void UpdateSelectedEffect()
    {
        string name;
        IDictionary<string, string> attributes;
        GetSelectedEffectData(out name, out attributes);
        _selectedEffect = ZalvaTro.UtilWpf.ViewModels.Effects.EffectUtils.EffectFromData(name, attributes);
        OnPropertyChanged("SelectedEffect");
    }
}
