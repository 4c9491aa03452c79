/*
 * Base for markup parts. Subclasses compute text, and FormattedText applies the optional Format;
 * without one the text passes through unchanged.
 */
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download.Markup
{
    public abstract class SyntaxComponent
    {
		public abstract string Value(LiveDataContainer container, ref int index);

		public FormatExpression Format { get; set; }

		protected string FormattedText(string text, LiveDataContainer container)
        {
			if (Format != null)
			{
				return Format.Value(text, container);
			}

			return text;
        }
    }
}
