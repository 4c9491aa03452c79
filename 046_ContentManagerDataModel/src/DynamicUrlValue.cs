using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Base class for URL pieces and parts that makes up the literal pieces of a DynamicUrl.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(DynamicUrlMachineAttribute))]
    [XmlInclude(typeof(DynamicUrlLiteral))]
    [XmlInclude(typeof(DynamicUrlDateTime))]
    public abstract class DynamicUrlValue : BaseLevel
    {
        /// <summary>
        /// Gets whether this level does not change or whether it may produce a different result.
        /// </summary>
        public abstract Boolean IsStatic { get; }

        /// <summary>
        /// Gets the runtime value as a string.
        /// </summary>
        /// <returns>The string across all platforms.</returns>
        public abstract String Value();

        /// <summary>
        /// Performance gain - Overridden to avoid the computation of a percentage-encoded name
        /// </summary>
        [XmlIgnore]
        public override String Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Performance gain - Overridden to avoid the computation of a percentage-encoded name
        /// </summary>
        [XmlIgnore]
        public override Boolean NameSpecified
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the value that will be serialized by the XML serializer.
        /// </summary>
        /// <returns>The value of Value() by default.</returns>
        public virtual String SerializableValue()
        {
            return Value();
        }

        /// <summary>
        /// Returns the serializable value as a String.
        /// </summary>
        /// <returns>The value of SerializableValue().</returns>
        public override String ToString()
        {
            return SerializableValue();
        }
    }
}
