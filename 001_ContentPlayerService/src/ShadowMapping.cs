namespace ContentPlayerService
{
    using ContentManager.DataModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Collection of shadow property mappings, with supporting artifacts.
    /// </summary>
    internal class ShadowMapping
    {
        /// <summary>
        /// Either argument may be null and is then treated as empty.
        /// </summary>
        public ShadowMapping(IEnumerable<ShadowPropertyMapping> propertyMappings,
            IEnumerable<string> unusedShadowProperties)
        {
            if (propertyMappings != null)
            {
                foreach (ShadowPropertyMapping pm in propertyMappings)
                {
                    AddPropertyMapping(pm);
                }
            }
            if (unusedShadowProperties != null)
            {
                _unusedShadowProperties.AddRange(unusedShadowProperties);
            }
        }

        private void AddPropertyMapping(ShadowPropertyMapping propertyMapping)
        {
            // Mappings are keyed by settings property name, so a later duplicate replaces an
            // earlier one instead of throwing.
            _propertyMappings[propertyMapping.SettingsPropertyName] = propertyMapping;
        }

        /// <summary>
        /// Find the PropertyMapping specified by a given DataModel class property name.
        /// </summary>
        /// <param name="settingsPropertyName">A property or field name of a DataModel class.</param>
        /// <param name="result">Receives the shadow mapping, if any.</param>
        /// <returns>True, on success.</returns>
        public bool TryGetPropertyBySettings(string settingsPropertyName, out ShadowPropertyMapping? result)
        {
            return _propertyMappings.TryGetValue(settingsPropertyName, out result);
        }

        /// <summary>
        /// Determine whether the given shadow property name is one that is deliberately ignored.
        /// </summary>
        /// <param name="shadowPropertyName">Name of a shadow property or section.</param>
        /// <returns>True if <paramref name="shadowPropertyName" /> is not currently in use.</returns>
        public bool IsShadowPropertyUnused(string shadowPropertyName)
        {
            // The comparison is an ordinal, case-sensitive list lookup.
            return _unusedShadowProperties.Contains(shadowPropertyName);
        }

        /// <summary>
        /// Find the PropertyMapping specified by a given cloud shadow property name.
        /// </summary>
        /// <param name="shadowPropertyName">
        /// A property name in the desired json sent by the cloud. This the logical name; the method
        /// may compare any reasonable subset of the shadow property name.
        /// </param>
        /// <param name="result">Receives the shadow mapping, if any.</param>
        /// <returns>True, on success.</returns>
        /// <remarks>
        /// The first argument represents what's of interest from a shadow standpoint, but the algorithm this
        /// method incorporates may be different than the algorithm that callback uses to actually do the
        /// association.
        /// </remarks>
        public bool TryGetPropertyByShadow(string shadowPropertyName, out ShadowPropertyMapping? result)
        {
            // Matching is on PropertyName alone, so a root property and a sectioned property with
            // the same name conflict. The first match in dictionary enumeration order wins.
            result = null;
            foreach (ShadowPropertyMapping pm in _propertyMappings.Values)
            {
                if (pm.AppliesToShadowProperty(shadowPropertyName))  // the section name is not compared
                {
                    result = pm;
                    break;
                }
            }
            return result != null;
        }

        /// <summary>
        /// Determine whether shadow mapping has a section with a given name.
        /// </summary>
        /// <param name="sectionName">Name of a Section to be tested.</param>
        /// <returns>True, if this section name existed.</returns>
        public bool HasSection(string sectionName)
        {
            // A sectionName of null throws NullReferenceException; root-level mappings have a null
            // SectionName and never match.
            return _propertyMappings.Values.Any(pm => sectionName.Equals(pm.ShadowProperty.SectionName));
        }

        private readonly Dictionary<string, ShadowPropertyMapping> _propertyMappings = new();
        private readonly List<string> _unusedShadowProperties = new();
    }
}
