/*
 * Declares four internal enums; naming-style rule IDE1006 is disabled around them.
 */
#pragma warning disable IDE1006 // Naming Styles

namespace ZALVATRO.Scripting.Antlr
{
	internal enum FormatLiteral
	{
		/// <summary>
		/// Members have no explicit values, so they number from zero in order: Decode is 0 and
		/// Upper is 6.
		/// </summary>
		Decode,
		Encode,
		HtmlDecode,
		HtmlEncode,
		Lower,
		Trim,
		Upper
	}

	internal enum NameType
	{
		Env,
		Exp,
		Prop,
		Res,
		Url,
		Var
	}

	internal enum OffsetableType
	{
		Band,
		Page,
		Row
	}

	internal enum LiteralType
	{
		Bands,
		Lb,
		N,
		Pages,
		Rb,
		Rows
	}
}
#pragma warning restore IDE1006 // Naming Styles
