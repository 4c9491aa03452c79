/*
 * Holds one name/value pair together with the level it belongs to and whether it came from a
 * resource rather than a plain variable. All values are set once in the constructor, since the
 * setters are private.
 */
namespace ZALVATRO.ContentManagerShared.Conditions
{
    public class VariableDefinition
    {
        #region Constructors

        public VariableDefinition(string name, string value, ContentManager.DataModel.ExternallyReferencedLevel location, bool isFromResource)
        {
            Name = name;
            Value = value;
            Location = location;
            IsFromResource = isFromResource;
        }

        #endregion Constructors

        #region Public properties
        public string Name { get; private set; }
        public string Value { get; private set; }
        public ContentManager.DataModel.ExternallyReferencedLevel Location { get; private set; }
        public bool IsFromResource { get; private set; }

        #endregion Public properties
    }
}
