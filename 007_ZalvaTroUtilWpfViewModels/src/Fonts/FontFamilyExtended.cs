using System;
using System.Windows;
using System.Windows.Media;

namespace ZalvaTro.UtilWpf.ViewModels.Fonts
{
    /// <summary>
    /// Replacement <see cref="FontFamily"/> class that provides a <see cref="DisplayName"/> property that does not have the unique ID suffix.
    /// </summary>
    public class FontFamilyExtended : FontFamily
    {
        public FontFamilyExtended()
        {}

        public FontFamilyExtended(string familyName) : base(familyName)
        {}

        public FontFamilyExtended(Uri? baseUri, string? familyName) : base(baseUri, familyName)
        {}

        /// <summary>
        /// Only BaseUri and Source are carried over into the new family.
        /// </summary>
        public FontFamilyExtended(FontFamily fontFamily)
            : base(fontFamily.BaseUri, fontFamily.Source)
        {}

        /// <summary>
        /// The cleaned UI friendly name of the <see cref="FontFamily"/>.
        /// </summary>
        public string? DisplayName => FontUtil.CleanFamilyName(Source);

        /// <inheritdoc />
        public override bool Equals(object o)
        {
            var f = o as FontFamilyExtended;
            if (f == null)
                return false;
            // Only another FontFamilyExtended can be equal. A plain FontFamily with the same
            // Source is not. Case is ignored.
            return string.Equals(Source, f.Source, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Without a Source, the base hash is used.
            if (Source == null)
                return base.GetHashCode();

            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Source);
        }
    }
}
