using System ;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq ;

namespace ZALVATRO.ContentPlayerTasks
{
    class ShadowMapping
    {
        /// <summary>
        /// Keyed by settings property name; a later mapping with the same settings name replaces an
        /// earlier one.
        /// </summary>
        readonly Dictionary<string, ShadowPropertyMapping> _propertyMappings 
            = new Dictionary<string,ShadowPropertyMapping>();

        readonly List<string> _unusedShadowProperties = new List<string>();

        public ShadowMapping(
            IEnumerable<ShadowPropertyMapping> propertyMappings,
            IEnumerable<string> unusedShadowProperties)
        {
            // Null sequences are accepted and give an empty mapping.
            if (propertyMappings != null)
            {
                foreach (ShadowPropertyMapping pm in propertyMappings)
                    AddPropertyMapping(pm);
            }

            if (unusedShadowProperties != null)
                _unusedShadowProperties.AddRange(unusedShadowProperties);
        }

        private void AddPropertyMapping(ShadowPropertyMapping propertyMapping)
        {
            _propertyMappings[propertyMapping.SettingsPropertyName] = propertyMapping;
        }

        public bool TryGetPropertyBySettings(
            string settingsPropertyName,
            [MaybeNullWhen(false)] out ShadowPropertyMapping result
        )
        {
            return _propertyMappings.TryGetValue(settingsPropertyName, out result );
        }

        /// <summary>
        /// Intended to guard against receiving deltas that are intended only for reporting, which
        /// have no impact on player configuration, and therefore should be ignored.
        /// </summary>
        /// <param name="shadowPropertyName">
        /// As returned by <see cref="ShadowPropertyMapping.AppliesToShadowProperty(string)"/> from
        /// a corresponding instance in the <see cref="IEnumerable{ShadowPropertyMapping}"/>
        /// sequence given into the <see cref="IEnumerable{string}"/> representing unused shadow properties
        /// from the constructor for the current object instance.
        /// </param>
        /// <returns>
        /// True when the given name is in the list of unused shdaow properties.
        /// </returns>
        public bool IsShadowPropertyUnused(string shadowPropertyName)
        {
            return _unusedShadowProperties.Contains(shadowPropertyName);
        }

        /// <summary>
        /// Get the <see cref="ShadowPropertyMapping"/> instance by the shadow-property name, as given
        /// from a shadow delta.
        /// </summary>
        /// <param name="shadowPropertyName"></param>
        /// <param name="result">
        /// Found instance when returns true, null when returns false.
        /// </param>
        /// <returns>
        /// True if an instance was found, otherwise false.
        /// </returns>
        public bool TryGetPropertyByShadow(
            string shadowPropertyName,
            [MaybeNullWhen(false)] out ShadowPropertyMapping result)
        {
            result = null;
            // This is a linear scan that ignores the section name, so two mappings with the same
            // shadow name in different sections resolve to whichever the dictionary enumerates
            // first.
            foreach (ShadowPropertyMapping pm in _propertyMappings.Values)
            {
                if (pm.AppliesToShadowProperty(shadowPropertyName))
                {
                    result = pm;
                    break;
                }
            }
            return (result != null);
        }

        /// <summary>
        /// Determines whether a property delta was received for the given section. This check is
        /// equivalent to a check of the keys in a shadow delta, which contain the key of the section
        /// for nested objects to update.
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns>
        /// True when the given section name exists as a key in the parent dict that the delta is made
        /// within, and therefore the present <see cref="ShadowMapping"/> instance has an entry for
        /// the corresponding <see cref="ShadowProperty.SectionName"/> which will allow this method
        /// to return true.
        /// </returns>
        public bool HasSection(string sectionName)
        {
            // This throws NullReferenceException when sectionName is null; root-level mappings
            // have a null SectionName and so never match.
            return _propertyMappings.Values.Any(pm => sectionName.Equals(pm.ShadowProperty.SectionName));
        }
    }
}
