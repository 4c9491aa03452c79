/*
 * Fixed list of named colors that ColorTranslator searches in both directions. FromHtml finds an
 * entry by case-insensitive Name and builds the Color with Color.FromName(MappedName ?? Name).
 * ToHtml collects every entry whose R, G and B equal those of a given Color. The array is created
 * once, by the static property initializer, and every caller enumerates that same instance. Twelve
 * common names come first, ahead of the rest.
 */
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ContentManager.Util
{
    /// <summary>
    /// Entries that share R, G and B give ToHtml several matches. Transparent and White share 255,
    /// 255, 255 and differ only in their first number, and ToHtml resolves that pair through the
    /// color's alpha. Other shared triples are not resolved there, so such a color is written as
    /// hex instead of a name. Examples are Gray and Grey at 128, 128, 128, Aqua and Cyan at 0, 255,
    /// 255, and Fuchsia, Fuschia and Magenta at 255, 0, 255; opaque gray therefore comes out as
    /// #FF808080.
    /// </summary>
    public static class ColorTable
    {
        /// <summary>
        /// The five-argument entries pair a second name with the first, such as Grey with Gray or
        /// DarkMagena with DarkMagenta, and repeat the numbers of that name's own entry. FromHtml
        /// never reads an entry's numbers: its result depends only on which name the entry exposes
        /// as MappedName or Name. The numbers feed only ToHtml's comparison, so adding a name whose
        /// R, G and B equal an existing entry's turns that color's ToHtml result from a name into
        /// hex. Since ToHtml names a color only on a single match and FromHtml takes the first name
        /// match, entry order matters only if two entries share a name.
        /// </summary>
        public static IEnumerable<LocalColor> List { get; } = new[]
        {
            new LocalColor("Transparent",           0, 255, 255, 255),
            new LocalColor("White",               255, 255, 255, 255),
            new LocalColor("Black",               255,   0,   0,   0),
            new LocalColor("Blue",                255,   0,   0, 255),
            new LocalColor("Gray",                255, 128, 128, 128),
            new LocalColor("Green",               255,   0, 128,   0),
            new LocalColor("Grey",    "Gray",     255, 128, 128, 128),
            new LocalColor("Indigo",              255,  75,   0, 130),
            new LocalColor("Orange",              255, 255, 165,   0),
            new LocalColor("Red",                 255, 255,   0,   0),
            new LocalColor("Violet",              255, 238, 130, 238),
            new LocalColor("Yellow",              255, 255, 255,   0),

            // Sorted ABC alphabetically.
            new LocalColor("AliceBlue",           255, 240, 248, 255),
            new LocalColor("AntiqueWhite",        255, 250, 235, 215),
            new LocalColor("Aqua",                255,   0, 255, 255),
            new LocalColor("Aquamarine",          255, 127, 255, 212),
            new LocalColor("Azure",               255, 240, 255, 255),

            new LocalColor("Beige",               255, 245, 245, 220),
            new LocalColor("Bisque",              255, 255, 228, 196),
            new LocalColor("BlanchedAlmond",      255, 255, 255, 205),
            new LocalColor("BlueViolet",          255, 138,  43, 226),
            new LocalColor("Brown",               255, 165,  42,  42),
            new LocalColor("BurlyWood",           255, 222, 184, 135),

            new LocalColor("CadetBlue",           255,  95, 158, 160),
            new LocalColor("Chartreuse",          255, 127, 255,   0),
            new LocalColor("Chocolate",           255, 210, 105,  30),
            new LocalColor("Coral",               255, 255, 127,  80),
            new LocalColor("CornflowerBlue",      255, 100, 149, 237),
            new LocalColor("Cornsilk",            255, 255, 248, 220),
            new LocalColor("Crimson",             255, 220,  20,  60),
            new LocalColor("Cyan",                255,   0, 255, 255),

            new LocalColor("DarkBlue",            255,   0,   0, 139),
            new LocalColor("DarkCyan",            255,   0, 139, 139),
            new LocalColor("DarkGoldenrod",       255, 184, 134,  11),
            new LocalColor("DarkGray",            255, 169, 169, 169),
            new LocalColor("DarkGreen",           255,   0, 100,   0),
            new LocalColor("DarkGrey", "DarkGray",255, 169, 169, 169),
            new LocalColor("DarkKhaki",           255, 189, 183, 107),
            new LocalColor("DarkMagena", "DarkMagenta", 255, 139,   0, 139),
            new LocalColor("DarkMagenta",         255, 139,   0, 139),
            new LocalColor("DarkOliveGreen",      255,  85, 107,  47),
            new LocalColor("DarkOrange",          255, 255, 140,   0),
            new LocalColor("DarkOrchid",          255, 153,  50, 204),
            new LocalColor("DarkRed",             255, 139,   0,   0),
            new LocalColor("DarkSalmon",          255, 233, 150, 122),
            new LocalColor("DarkSeaGreen",        255, 143, 188, 143),
            new LocalColor("DarkSlateBlue",       255,  72,  61, 139),
            new LocalColor("DarkSlateGray",       255,  40,  79,  79),
            new LocalColor("DarkSlateGrey", "DarkSlateGray", 255, 40,79, 79),
            new LocalColor("DarkTurquoise",       255,   0, 206, 209),
            new LocalColor("DarkViolet",          255, 148,   0, 211),
            new LocalColor("DeepPink",            255, 255,  20, 147),
            new LocalColor("DeepSkyBlue",         255,   0, 191, 255),
            new LocalColor("DimGray",             255, 105, 105, 105),
            new LocalColor("DimGrey", "DimGray",  255, 105, 105, 105),
            new LocalColor("DodgerBlue",          255,  30, 144, 255),

            new LocalColor("Firebrick",           255, 178,  34,  34),
            new LocalColor("FloralWhite",         255, 255, 250, 240),
            new LocalColor("ForestGreen",         255,  34, 139,  34),
            new LocalColor("Fuchsia",             255, 255,   0, 255),
            new LocalColor("Fuschia", "Fuchsia",  255, 255,   0, 255),

            new LocalColor("Gainsboro",           255, 220, 220, 220),
            new LocalColor("GhostWhite",          255, 248, 248, 255),
            new LocalColor("Gold",                255, 255, 215,   0),
            new LocalColor("Goldenrod",           255, 218, 165,  32),
            new LocalColor("GreenYellow",         255, 173, 255,  47),

            new LocalColor("Honeydew",            255, 240, 255, 240),
            new LocalColor("HotPink",             255, 255, 105, 180),

            new LocalColor("IndianRed",           255, 205,  92,  92),
            new LocalColor("Ivory",               255, 255, 240, 240),

            new LocalColor("Khaki",               255, 240, 230, 140),

            new LocalColor("Lavender",            255, 230, 230, 250),
            new LocalColor("LavenderBlush",       255, 255, 240, 245),
            new LocalColor("LawnGreen",           255, 124, 252,   0),
            new LocalColor("LemonChiffon",        255, 255, 250, 205),
            new LocalColor("LightBlue",           255, 173, 216, 230),
            new LocalColor("LightCoral",          255, 240, 128, 128),
            new LocalColor("LightCyan",           255, 224, 255, 255),
            new LocalColor("LightGoldenrodYellow",255, 250, 250, 210),
            new LocalColor("LightGray",           255, 211, 211, 211),
            new LocalColor("LightGreen",          255, 144, 238, 144),
            new LocalColor("LightGrey", "LightGray", 255, 211,211, 211),
            new LocalColor("LightPink",           255, 255, 182, 193),
            new LocalColor("LightSalmon",         255, 255, 160, 122),
            new LocalColor("LightSeaGreen",       255,  32, 178, 170),
            new LocalColor("LightSkyBlue",        255, 135, 206, 250),
            new LocalColor("LightSlateGray",      255, 119, 136, 153),
            new LocalColor("LightSlateGrey", "LightSlateGray", 255, 119, 136, 153),
            new LocalColor("LightSteelBlue",      255, 176, 196, 222),
            new LocalColor("LightYellow",         255, 255, 255, 224),
            new LocalColor("Lime",                255,   0, 255,   0),
            new LocalColor("LimeGreen",           255,  50, 205,  50),
            new LocalColor("Linen",               255, 250, 240, 230),

            new LocalColor("Magenta",             255, 255,   0, 255),
            new LocalColor("Maroon",              255, 128,   0,   0),
            new LocalColor("MediumAquamarine",    255, 102, 205, 170),
            new LocalColor("MediumBlue",          255,   0,   0, 205),
            new LocalColor("MediumOrchid",        255, 186,  85, 211),
            new LocalColor("MediumPurple",        255, 147, 112, 219),
            new LocalColor("MediumSeaGreen",      255,  60, 179, 113),
            new LocalColor("MediumSlateBlue",     255, 123, 104, 238),
            new LocalColor("MediumSpringGreen",   255,   0, 250, 154),
            new LocalColor("MediumTurquoise",     255,  72, 209, 204),
            new LocalColor("MediumVioletRed",     255, 199,  21, 112),
            new LocalColor("MidnightBlue",        255,  25,  25, 112),
            new LocalColor("MintCream",           255, 245, 255, 250),
            new LocalColor("MistyRose",           255, 255, 228, 225),
            new LocalColor("Moccasin",            255, 255, 228, 181),

            new LocalColor("NavajoWhite",         255, 255, 222, 173),
            new LocalColor("Navy",                255,   0,   0, 128),

            new LocalColor("OldLace",             255, 253, 245, 230),
            new LocalColor("Olive",               255, 128, 128,   0),
            new LocalColor("OliveDrab",           255, 107, 142,  45),
            new LocalColor("OrangeRed",           255, 255,  69,   0),
            new LocalColor("Orchid",              255, 218, 112, 214),

            new LocalColor("PaleGoldenrod",       255, 238, 232, 170),
            new LocalColor("PaleGreen",           255, 152, 251, 152),
            new LocalColor("PaleTurquoise",       255, 175, 238, 238),
            new LocalColor("PaleVioletRed",       255, 219, 112, 147),
            new LocalColor("PapayaWhip",          255, 255, 239, 213),
            new LocalColor("PeachPuff",           255, 255, 218, 155),
            new LocalColor("Peru",                255, 205, 133,  63),
            new LocalColor("Pink",                255, 255, 192, 203),
            new LocalColor("Plum",                255, 221, 160, 221),
            new LocalColor("PowderBlue",          255, 176, 224, 230),
            new LocalColor("Purple",              255, 128,   0, 128),

            new LocalColor("RosyBrown",           255, 188, 143, 143),
            new LocalColor("RoyalBlue",           255,  65, 105, 225),

            new LocalColor("SaddleBrown",         255, 139,  69,  19),
            new LocalColor("Salmon",              255, 250, 128, 114),
            new LocalColor("SandyBrown",          255, 244, 164,  96),
            new LocalColor("SeaGreen",            255,  46, 139,  87),
            new LocalColor("Seashell",            255, 255, 245, 238),
            new LocalColor("Sienna",              255, 160,  82,  45),
            new LocalColor("Silver",              255, 192, 192, 192),
            new LocalColor("SkyBlue",             255, 135, 206, 235),
            new LocalColor("SlateBlue",           255, 106,  90, 205),
            new LocalColor("SlateGray",           255, 112, 128, 144),
            new LocalColor("SlateGrey", "SlateGray",255, 112, 128, 144),
            new LocalColor("Snow",                255, 255, 250, 250),
            new LocalColor("SpringGreen",         255,   0, 255, 127),
            new LocalColor("SteelBlue",           255,  70, 130, 180),

            new LocalColor("Tan",                 255, 210, 180, 140),
            new LocalColor("Teal",                255,   0, 128, 128),
            new LocalColor("Thistle",             255, 216, 191, 216),
            new LocalColor("Tomato",              255, 253,  99,  71),
            new LocalColor("Turquoise",           255,  64, 224, 208),

            new LocalColor("Wheat",               255, 245, 222, 179),
            new LocalColor("WhiteSmoke",          255, 245, 245, 245),

            new LocalColor("YellowGreen",         255, 154, 205,  50),
        };
    }
}
