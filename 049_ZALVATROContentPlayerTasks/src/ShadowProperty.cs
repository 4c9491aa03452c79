using ZalvaTro.Base ;
using System ;
using System.Text;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Represents a property that is shared with clients (browsers, Web Player mobile app, console app, etc.)
    /// and stored by the Azure IoT Hub Device Shadow.
    /// </summary>
    class ShadowProperty
    {
        /// <summary>
        /// Name of the property as seen by shadow data source consumers.
        /// </summary>
        public string PropertyName {
            get;
        }

        /// <summary>
        /// Name of the section of the shadow object that contains this instance's property.
        /// When null, then <see cref="PropertyName"/> exists inside the root-level of the
        /// shadow object.
        /// </summary>
        public string SectionName {
            get;
        }

        /// <summary>
        /// Instantiates a new immutable instance with the given names.
        /// </summary>
        /// <param name="propertyName">
        /// By-reference assignment to <see cref="PropertyName"/>.
        /// Must not be null or empty.
        /// </param>
        /// <param name="sectionName">
        /// When this is an empty string, it is assigned as null; otherwise,
        /// by-reference assignment to <see cref="SectionName"/>.
        /// </param>
        public ShadowProperty(string propertyName, string sectionName)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentException("propertyName cannot be null or empty.", nameof(propertyName));

            this.PropertyName = propertyName;
            // Normalizing "" to null keeps Equals, GetHashCode and the root-level test consistent:
            // "" and null both mean the root.
            this.SectionName = EmptyToNull(sectionName);
        }

        static string EmptyToNull(string s)
        {
            return (string.IsNullOrEmpty(s)) ? null : s;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as ShadowProperty;
            return (other != null
                && string.Equals(this.PropertyName, other.PropertyName)
                && string.Equals(this.SectionName, other.SectionName)
            );
        }

        /// <summary>
        /// Hash function combining the hash codes of <see cref="PropertyName"/> and <see cref="SectionName"/>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal instances hash the same because both Equals and the hash use exactly
            // PropertyName and SectionName.
            return HashHelper.GetHashCode(this.PropertyName, this.SectionName);
        }

        /// <summary>
        /// String representation of the current instance. Formatted as
        /// "<see cref="SectionName"/> / <see cref="PropertyName"/>"
        /// (without quotes), or just <see cref="PropertyName"/> when there is no given
        /// <see cref="SectionName"/>.
        /// </summary>
        /// <returns>
        /// For example, "channel/versionId" when <see cref="SectionName"/> is "channel" and
        /// <see cref="PropertyName"/> is "versionId" (without quotes of course).
        /// </returns>
        public override string ToString()
        {
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(this.SectionName))
            {
                result.Append(this.SectionName);
                result.Append('/');
            }
            result.Append(PropertyName);
            return result.ToString();
        }
    }
}
