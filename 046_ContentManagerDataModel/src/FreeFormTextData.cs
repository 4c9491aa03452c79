using System;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Data to be used when generating RenderableContent.
	/// </summary>
	[XmlInclude(typeof(FreeFormMarkupData))]
	[XmlInclude(typeof(PaginationData))]
	[XmlInclude(typeof(QuickIndexData))]
	[XmlInclude(typeof(ProgressiveMeterData))]
	[Serializable]
    public class FreeFormTextData : FreeFormItemData
    {
        #region Member variables

		/// <summary>
		/// Text starts empty and the setter keeps it from ever being null.
		/// </summary>
		private string _text = String.Empty;

		#endregion

        #region Constructor
        public FreeFormTextData() : base() { }
        #endregion

        #region Object overrides
        /// <summary>
        /// ToString returns the text itself, so an empty item prints as an empty string.
        /// </summary>
        public override String ToString()
        {
            return Text;
        }
        #endregion

		#region IDataBinding Members
        [ExternalProperty("property_text")]
        public virtual string Text
        {
            get { return _text; }
            set
            {
				// Both null and empty are stored as String.Empty, so Text never returns null.
				string text = (String.IsNullOrEmpty(value) ? String.Empty : value);
            	_text = text;
            }
        }

        /// <summary>
        /// Determines the whether or not the value of the this object points to a file.
        /// </summary>
        /// <returns>True if the value points to a file; False otherwise.</returns>
        /// <remarks>
        /// Not all TextConverters support file, or even file placeholders,
        /// so only run this if this object's Converters property contains TextConverter.IsImageTextConverter is true.
        /// </remarks>
        public virtual bool PointsToFile()
        {
            bool pointsToFile = false;
            // This works on a copy, so the lowercasing and replacements below never change Text.
            string value = Text?.Clone() as string;

            if (TextConverter.IsSimpleImageConverter(Converters) && !string.IsNullOrEmpty(value))
            {
                value = value.ToLower();
                // The {&lb} and {&rb} tokens are removed before the "{" check, so only other
                // braces count as a placeholder.
                value = value.Replace("{&lb}", String.Empty);
                value = value.Replace("{&rb}", String.Empty);

                // Any remaining "{" marks the text as a placeholder and gives false without
                // checking the path.
                pointsToFile = !value.Contains("{") ? Util.IO.IsUrlAFile(value) : false;
            }

            return pointsToFile;
        }

		#endregion

        #region ILevel Members
		public override bool Equals(object obj)
		{
			var other = obj as FreeFormTextData;
			if (other is null) return false;

			// base.Equals is called with the original obj, so base-class fields also have to
			// match.
			return base.Equals(obj)
			       && EqualsHelpers.ObjectEquals(Text, other.Text);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode()
			       ^ EqualsHelpers.ObjectGetHashCode(Text);
		}

		public override void Assign(Object source)
        {
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				// A source that is not a FreeFormTextData only copies the base fields and leaves
				// Text as it is.
				if (source is FreeFormTextData data)
				{
					Text = data.Text;
				}
			}
        }
        #endregion
    }
}
