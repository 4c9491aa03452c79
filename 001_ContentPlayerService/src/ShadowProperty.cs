namespace ContentPlayerService
{
    using ZalvaTro.Base;
    using System;
    using System.Text;

    /// <summary>
    /// Unique name of a property in cloud shadow data, with some extra stuff.
    /// </summary>
    /// <remarks>
    /// Since shadow properties may exist in a nested section, a value of this type
    /// uniquely identifies a property in a shadow JSON object.
    /// </remarks>
    internal class ShadowProperty
    {
        /// <summary>Construct a ShadowProperty value.</summary>
        /// <param name="propertyName">Name of the property or section. Required.</param>
        /// <param name="sectionName">
        /// Shadow section name, or null / empty if the property lives in the root of its shadow object.
        /// </param>
        public ShadowProperty(string propertyName, string? sectionName)
        {
            // An empty name would produce a "section/" key with no property name.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("propertyName cannot be null or empty.", nameof(propertyName));
            }

            PropertyName = propertyName;
            // Normalising "" to null makes Equals and GetHashCode treat an empty section and no
            // section as the same root placement.
            SectionName = EmptyToNull(sectionName);
        }

        private static string? EmptyToNull(string? s)
        {
            return (!string.IsNullOrEmpty(s)) ? s : null;
        }

        public override bool Equals(object? obj)
        {
            return obj is ShadowProperty other
                && string.Equals(PropertyName, other.PropertyName)
                && string.Equals(SectionName, other.SectionName);
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(PropertyName, SectionName);
        }

        public override string ToString()
        {
            // The result is "section/property", or just "property" at the root, for example
            // "channel/id".
            StringBuilder text = new();
            if (!string.IsNullOrEmpty(SectionName))
            {
                text.Append(SectionName);
                text.Append('/');
            }
            text.Append(PropertyName);
            return text.ToString();
        }

        /// <summary>The simple name of a Shadow property, e.g. "desiredPlayerStartupTimeStamp".</summary>
        public string PropertyName { get; }

        /// <summary>
        /// Simple name of a Shadow Section beneath the Desired section, e.g. "myNestedSectionName".
        /// Or null if this property is an immediate member of the desired section.
        /// </summary>
        public string? SectionName { get; }
    }
}
