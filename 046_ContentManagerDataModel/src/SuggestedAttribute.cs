namespace ContentManager.DataModel
{
    /// <summary>
    /// This class holds information about attributes commonly associated with certain player commands.
    /// </summary>
    public class SuggestedAttribute
    {
        /// <summary>
        /// Attribute name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Default value for attribute.
        /// </summary>
        public readonly string Value;

        /// <summary>
        /// How the value field is interpreted by the command editor.
        /// </summary>
        public readonly SuggestedAttributeKind Kind;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of attribute.</param>
        /// <param name="value">String representation of attribute value.</param>
        /// <param name="kind">How value field is interpreted by command editor.</param>
        public SuggestedAttribute(string name, string value, SuggestedAttributeKind kind)
        {
            // Fields are readonly, so a suggestion cannot change after construction.
            Name = name;
            Value = value;
            Kind = kind;
        }
    }
}
