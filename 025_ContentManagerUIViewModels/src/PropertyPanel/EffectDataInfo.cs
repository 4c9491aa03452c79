/*
 * Holds an effect name with string attributes and converts to and from EffectData. Attributes are
 * copied into one private dictionary built with Event.Comparer. Assigning Attributes therefore
 * replaces its entries, not the dictionary instance. Equality and hashing treat every instance
 * without a name as the same value regardless of attributes. This matches ToEffectData returning
 * null for such instances.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class EffectDataInfo
    {
        private readonly IDictionary<string, string> _attributes = new Dictionary<string, string>(Event.Comparer);
        public string EffectName { get; set; }

        public IDictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                // Only the entries are copied, so later changes to the caller's dictionary are not
                // seen here.
                SetAttributes(value);
            }
        }

        public EffectDataInfo()
        {
        }

        public EffectDataInfo(string effectName, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            EffectName = effectName;
            SetAttributes(attributes);
        }

        private void SetAttributes(IEnumerable<KeyValuePair<string, string>> value)
        {
            _attributes.Clear();
            if (value!=null)
            {
                foreach (var pair in value)
                {
                    // Indexer assignment means a key repeated under the dictionary's comparer
                    // keeps its last value instead of throwing.
                    _attributes[pair.Key] = pair.Value;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if(obj is EffectDataInfo e)
            {
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Two nameless instances are equal even with different attributes, e.g. one empty
                // and one holding attributes but a null name.
                if (! HasEffectName 
                    && ! e.HasEffectName)
                {
                    return true;
                }
                return string.Equals(EffectName, e.EffectName) && EqualsHelpers.DictionaryEquals(Attributes, e.Attributes);
            }
            return false;
        }

        public override int GetHashCode()
        {
            if (! HasEffectName)
            {
                // All nameless instances share one hash, as Equals requires.
                return string.Empty.GetHashCode();
            }
            return HashHelper.GetHashCode(EffectName, EqualsHelpers.DictionaryGetHashCode(Attributes));
        }

        public override string ToString()
        {
            return EffectName;
        }

        public EffectData ToEffectData()
        {
            if (! HasEffectName)
            {
                return null;
            }
            return new EffectData
            {
                Name = EffectName,
                Attributes = Attributes
            };
        }

        public static EffectDataInfo FromEffectData(EffectData effectData)
        {
            if (effectData ==null)
            {
                // A null input yields a nameless instance, which ToEffectData turns back into
                // null, so null round-trips.
                return new EffectDataInfo();
            }
            return new EffectDataInfo(effectData.Name, effectData.Attributes);
        }

        public bool HasEffectName
        {
            get
            {
                return ! string.IsNullOrEmpty(EffectName);
            }
        }
    }
}
