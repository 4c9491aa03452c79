/*
 * Font style flags that combine bitwise; Regular, zero, means none set.
 */
using System;

namespace ZalvaTro.Base;

[Flags]
public enum FontStyle {
	Bold = 1,
	Italic = 2,
	Regular = 0,
	Strikeout = 8,
	Underline = 4
}
