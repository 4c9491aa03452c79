using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
	/// <summary>
	/// Provide access to <see cref="HtmlTextConverter"/> <b>ConvertedOverride</b> implementation.
	/// </summary>
	/// <remarks>
	/// While <see cref="LiveDataContainer"/> is known to Download, this assembly is not referenced by CM.
	/// <see cref="HtmlTextConverterUtil"/> will satisfy CM dependencies at design time.
	/// </remarks>
	public static class HtmlTextConverterUtil
	{
		/// <summary>
		/// Returns the text unchanged, ignoring the converter and the context; a null text stays
		/// null.
		/// </summary>
		public static string? ConvertedOverride(this ContentManager.DataModel.HtmlTextConverter htc,
		                                        string?                                        text,
		                                        IPlayerContext                                 context)
		{
			return text;
		}
	}
}
