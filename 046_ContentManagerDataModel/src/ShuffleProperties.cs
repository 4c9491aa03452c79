/*
 * Holds a shuffle setting whose only own value is a weight markup text. Copying through Assign,
 * equality, hashing and the display string are all driven by that text, and the base name is
 * reported as not specified.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable]
    public class ShuffleProperties : BaseLevel
    {
        /// <summary>
        /// Starts empty and the setter drops null, so this field is never null.
        /// </summary>
        private string _weightMarkupText = string.Empty;

        public ShuffleProperties()
        {
        }

        #region Overrides of BaseLevel

        [XmlIgnore]
        public override bool NameSpecified => false;

        #endregion

        [ExternalProperty("property_weightMarkupText")]
        public virtual string WeightMarkupText
        {
            get { return _weightMarkupText; }
            set { if (value != null) _weightMarkupText = value; }
        }

        #region Overrides of BaseLevel

        /// <summary>
        /// Base state is copied first, then the text. A source that is not a ShuffleProperties
        /// fails at the cast, after base.Assign has already run.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source)
                return;

            base.Assign((object)source);

            ShuffleProperties sourceShuffleProperties = (ShuffleProperties)source;
            WeightMarkupText = sourceShuffleProperties.WeightMarkupText;
        }

        public override bool Equals(object obj)
        {
            ShuffleProperties other = obj as ShuffleProperties;
            if (other == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Ignoring all other properties; this matching WeightMarkupText is sufficient.
            return EqualsHelpers.ObjectEquals(WeightMarkupText, other.WeightMarkupText);
        }

        public override int GetHashCode()
        {
            return WeightMarkupText.GetHashCode();
        }

        /// <summary>
        /// Example: the text "Score" gives "Shuffle weighted on Score", while empty or blank text
        /// gives just "Shuffle".
        /// </summary>
        public override string ToString()
        {
            string retVal = "Shuffle";

            if (!string.IsNullOrWhiteSpace(WeightMarkupText))
                retVal += $" weighted on {WeightMarkupText}";

            return retVal;
        }

        #endregion
    }
}
