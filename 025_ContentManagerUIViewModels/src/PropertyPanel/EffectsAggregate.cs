/*
 * Combines the effect settings of one or more selected items into a single effect name and a set
 * of attribute values. Each value carries a flag saying whether every item agreed on it. One
 * instance is built per item from its EffectData, and Aggregate folds the others in. A mismatch in
 * names clears all attributes, while a mismatch in a value only clears that attribute's flag. The
 * view model reads values with GetAttribute, writes edits with SetAttribute or ChangeEffect, and
 * JoinForControl merges the result back into each item's own EffectData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public class EffectsAggregate : BaseAggregator
    {
        public string EffectName { get; private set; }

        /// <summary>
        /// False once the combined items had different effect names; in that state no attributes
        /// are kept.
        /// </summary>
        public bool AllSelectedHaveEqualName { get; private set; }

        private readonly IDictionary<string, EffectAttr> _attributes
            = new Dictionary<string, EffectAttr>();

        /// <summary>
        /// A null or nameless EffectData becomes the None effect. Any exception is logged and
        /// leaves the instance partly set, with AllSelectedHaveEqualName still false.
        /// </summary>
        public EffectsAggregate(EffectData controlEffectData)
        {
            try
            {
                this.EffectName = controlEffectData?.Name;

                if (String.IsNullOrEmpty(this.EffectName))
                {
                    this.EffectName = EffectMetadata.None.Name;
                }

                this.CopyAttributes(controlEffectData?.Attributes);
                this.AllSelectedHaveEqualName = true;
            }
            catch (Exception e)
            {
                Logger.Warn("EffectsAggregate constructor error", e);
            }
        }

        private void CopyAttributes(IDictionary<string, string> otherAttributes)
        {
            _attributes.Clear();
            if (otherAttributes != null && otherAttributes.Any())
            {
                foreach (KeyValuePair<string, string> pair in otherAttributes)
                {
                    _attributes.Add(pair.Key, new EffectAttr(pair.Value));
                }
            }
        }

        /// <summary>
        /// Creates new EffectAttr objects instead of sharing the other aggregate's entries. This
        /// matters because Aggregate and SetAttribute change entries in place, which would
        /// otherwise alter the source too.
        /// </summary>
        private void CopyAttributes(IDictionary<string, EffectAttr> otherAttributes)
        {
            _attributes.Clear();
            if (otherAttributes != null && otherAttributes.Any())
            {
                foreach (KeyValuePair<string, EffectAttr> pair in otherAttributes)
                {
                    _attributes.Add(pair.Key, new EffectAttr(pair.Value.AttributeValue, pair.Value.AllSelectedEqual));
                }
            }
        }

        /// <summary>
        /// Replaces this aggregate's state with a copy of another EffectsAggregate, setting the
        /// base flag UpdatingFromSourceSoNoSignalViewChange only for the duration of the copy.
        /// Other aggregator types are ignored.
        /// </summary>
        public override void Update(IPropertyAggregator newValue)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            if (newValue is EffectsAggregate other)
            {
                this.AllSelectedHaveEqualName = other.AllSelectedHaveEqualName;
                this.EffectName = other.EffectName;
                this.CopyAttributes(other._attributes);
                ChangeView = true;
            }

            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        /// Folds another item into this one. An attribute stays equal only if it is equal on both
        /// sides, present in the other, and has the same value. For example, Radius "5" against "5"
        /// stays equal, but "5" against "7" or a missing key becomes mixed. Keys that only the
        /// other item has are not added.
        /// </summary>
        public override void Aggregate(IPropertyAggregator combineObject)
        {
            UpdatingFromSourceSoNoSignalViewChange = true;
            if (combineObject is EffectsAggregate other)
            {
                if (!this.AllSelectedHaveEqualName || !other.AllSelectedHaveEqualName ||
                    !this.EffectName.Equals(other.EffectName))
                {
                    this.AllSelectedHaveEqualName = false;
                    _attributes.Clear();
                }
                else
                {
                    foreach (KeyValuePair<string, EffectAttr> pair in _attributes)
                    {
                        if (pair.Value.AllSelectedEqual && other._attributes.ContainsKey(pair.Key))
                        {
                            EffectAttr otherAttribute = other._attributes[pair.Key];
                            pair.Value.AllSelectedEqual =
                                otherAttribute.AllSelectedEqual && pair.Value.AttributeValue
                                    .Equals(otherAttribute.AttributeValue);
                        }
                        else
                        {
                            pair.Value.AllSelectedEqual = false;
                        }
                    }
                }

                ChangeView = true;
            }

            UpdatingFromSourceSoNoSignalViewChange = false;
        }

        /// <summary>
        /// Builds the EffectData to store on one item. With a shared name, agreed values are
        /// written as they are, and mixed values keep the item's own value when its name matches
        /// EffectName. Otherwise the aggregate's value is used. With mixed names, the item keeps
        /// its own name and attributes, defaulting to None when it has no name.
        /// </summary>
        public EffectData JoinForControl(EffectData controlEffectData)
        {
            EffectData joinReturned = new EffectData
            {
                Name = this.AllSelectedHaveEqualName ? this.EffectName : controlEffectData?.Name
            };

            if (String.IsNullOrEmpty(joinReturned.Name))
            {
                joinReturned.Name = EffectMetadata.None.Name;
            }

            if (AllSelectedHaveEqualName)
            {
                bool weChangedName = EffectName.Equals(controlEffectData?.Name);
                foreach (KeyValuePair<string, EffectAttr> pair in this._attributes)
                {
                    if (pair.Value.AllSelectedEqual)
                    {
                        joinReturned.Attributes.Add(pair.Key, pair.Value.AttributeValue);
                    }
                    else if (weChangedName && controlEffectData != null && controlEffectData.Attributes.ContainsKey(pair.Key))
                    {
                        joinReturned.Attributes.Add(pair.Key, controlEffectData.Attributes[pair.Key]);
                    }
                    else
                    {
                        joinReturned.Attributes.Add(pair.Key, pair.Value.AttributeValue);
                    }
                }
            }
            else if (controlEffectData != null)
            {
                foreach (KeyValuePair<string, string> pair in controlEffectData.Attributes)
                {
                    joinReturned.Attributes.Add(pair.Key, pair.Value);
                }
            }

            return joinReturned;
        }

        public string GetAttribute(string key, out bool allSelectedHaveValue)
        {
            if (_attributes.ContainsKey(key))
            {
                EffectAttr attr = _attributes[key];
                allSelectedHaveValue = attr.AllSelectedEqual;
                return attr.AttributeValue;
            }

            allSelectedHaveValue = false;
            return String.Empty;
        }

        /// <summary>
        /// An edit applies to every selected item, so an existing entry is marked equal again and
        /// an unknown key is added as equal.
        /// </summary>
        public void SetAttribute(string key, string newValue)
        {
            if (_attributes.ContainsKey(key))
            {
                EffectAttr attr = _attributes[key];
                attr.AttributeValue = newValue;
                attr.AllSelectedEqual = true;
            }
            else
            {
                _attributes.Add(key, new EffectAttr(newValue));
            }

            PartChanged();
        }

        /// <summary>
        /// Default arguments make a new entry an empty value that every item agrees on.
        /// </summary>
        private class EffectAttr
        {
            public string AttributeValue { get; set; }
            public bool AllSelectedEqual { get; set; }

            public EffectAttr(string attr = "", bool equal = true)
            {
                this.AttributeValue = attr;
                this.AllSelectedEqual = equal;
            }
        }

        /// <summary>
        /// Replaces the effect and all its attributes at once and marks the name as shared, because
        /// every selected item now gets this effect.
        /// </summary>
        public void ChangeEffect(string name, Dictionary<string, string> attributeDict)
        {
            this.EffectName = name;
            this.AllSelectedHaveEqualName = true;
            this.CopyAttributes(attributeDict);
            PartChanged();
            ChangeView = true;
        }
    }
}
