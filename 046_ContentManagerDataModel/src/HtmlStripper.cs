/*
 * Turns HTML into plain text with regular expressions: Process runs one fixed pipeline of optional
 * steps, each switched by a property. It first normalizes whitespace, then removes head, script
 * and style blocks and maps some tags to tab or carriage-return separators. Next it strips every
 * remaining tag, decodes character references through SpecialCharactersProcessed and a static name
 * table, and finally collapses runs of breaks and tabs. No \n survives into the output; every line
 * break is \r. Instances hold only option flags, and the static constructor fills the shared table
 * once, after which it is only read.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Match = System.Text.RegularExpressions.Match;

namespace ContentManager.DataModel
{
    public class HtmlStripper
    {
        /// <summary>
        /// Defaults: tabs, repeating spaces, br, paragraph, div, special characters and extra
        /// breaks are on. Line breaks, head, scripts, styles, table cells, li and table rows are
        /// off.
        /// </summary>
        private bool _removeTabs = true;

        private bool _removeRepeatingSpaces = true;

        private bool _removeLineBreaks;

        private bool _removeHead;

        private bool _removeScripts;

        private bool _removeStyles;

        private bool _processTableCells;

        private bool _processBr = true;

        private bool _processLi;

        private bool _processTableRows;

        private bool _processParagraph = true;

        private bool _processDiv = true;

        private bool _processSpecialCharacters = true;

        private bool _removeExtraLineBreaks = true;

        /// <summary>
        /// Matches decimal numeric references such as "&amp;#169;" only. Hex forms like
        /// "&amp;#x41;" aren't matched here and fall to the catch-all removal in
        /// SpecialCharactersProcessed.
        /// </summary>
        private static readonly Regex SpecialCharacterMatcher = new Regex("&#(?<code>\\d+);", RegexOptions.Compiled);
        /// <summary>
        /// Maps entity names, without "&amp;" and ";", to their text. Keys are case-sensitive, so
        /// "Agrave" and "agrave" are separate entries. The static constructor uses Add, which
        /// throws on a repeated key, so each name can appear only once.
        /// </summary>
        private static readonly Dictionary<string, string> _specialCharacters = new Dictionary<string, string>();

        public bool RemoveLineBreaks
        {
            get
            {
                return _removeLineBreaks;
            }
            set
            {
                _removeLineBreaks = value;
            }
        }

        public bool RemoveTabs
        {
            get
            {
                return _removeTabs;
            }
            set
            {
                _removeTabs = value;
            }
        }

        public bool RemoveRepeatingSpaces
        {
            get
            {
                return _removeRepeatingSpaces;
            }
            set
            {
                _removeRepeatingSpaces = value;
            }
        }

        public bool RemoveHead
        {
            get
            {
                return _removeHead;
            }
            set
            {
                _removeHead = value;
            }
        }

        public bool RemoveScripts
        {
            get
            {
                return _removeScripts;
            }
            set
            {
                _removeScripts = value;
            }
        }

        public bool RemoveStyles
        {
            get
            {
                return _removeStyles;
            }
            set
            {
                _removeStyles = value;
            }
        }

        public bool ProcessTableCells
        {
            get
            {
                return _processTableCells;
            }
            set
            {
                _processTableCells = value;
            }
        }

        public bool ProcessBr
        {
            get
            {
                return _processBr;
            }
            set
            {
                _processBr = value;
            }
        }

        public bool ProcessLi
        {
            get
            {
                return _processLi;
            }
            set
            {
                _processLi = value;
            }
        }

        public bool ProcessParagraph
        {
            get
            {
                return _processParagraph;
            }
            set
            {
                _processParagraph = value;
            }
        }

        public bool ProcessTableRows
        {
            get
            {
                return _processTableRows;
            }
            set
            {
                _processTableRows = value;
            }
        }

        public bool ProcessDiv
        {
            get
            {
                return _processDiv;
            }
            set
            {
                _processDiv = value;
            }
        }

        public bool ProcessSpecialCharacters
        {
            get
            {
                return _processSpecialCharacters;
            }
            set
            {
                _processSpecialCharacters = value;
            }
        }

        public bool RemoveExtraLineBreaks
        {
            get
            {
                return _removeExtraLineBreaks;
            }
            set
            {
                _removeExtraLineBreaks = value;
            }
        }

        /// <summary>
        /// Fills the entity table before any instance exists. Several names share a value; for
        /// example, brvbar and brkbar both give code point 166.
        /// </summary>
        static HtmlStripper()
        {
             _specialCharacters.Add("nbsp", " ");
             _specialCharacters.Add("amp", "&");
             _specialCharacters.Add("quot", "\"");
             _specialCharacters.Add("bull", "•");
             _specialCharacters.Add("frasl", "/");
             _specialCharacters.Add("lt", "<");
             _specialCharacters.Add("gt", ">");
             _specialCharacters.Add("copy", "©");
             _specialCharacters.Add("reg", "®");
             _specialCharacters.Add("ndash", char.ConvertFromUtf32(8211));
             _specialCharacters.Add("mdash", char.ConvertFromUtf32(8212));
             _specialCharacters.Add("iexcl", char.ConvertFromUtf32(161));
             _specialCharacters.Add("cent", char.ConvertFromUtf32(162));
             _specialCharacters.Add("pound", char.ConvertFromUtf32(163));
             _specialCharacters.Add("curren", char.ConvertFromUtf32(164));
             _specialCharacters.Add("yen", char.ConvertFromUtf32(165));
             _specialCharacters.Add("brvbar", char.ConvertFromUtf32(166));
             _specialCharacters.Add("brkbar", char.ConvertFromUtf32(166));
             _specialCharacters.Add("sect", char.ConvertFromUtf32(167));
             _specialCharacters.Add("uml", char.ConvertFromUtf32(168));
             _specialCharacters.Add("die", char.ConvertFromUtf32(168));
             _specialCharacters.Add("ordf", char.ConvertFromUtf32(170));
             _specialCharacters.Add("laquo", char.ConvertFromUtf32(171));
             _specialCharacters.Add("not", char.ConvertFromUtf32(172));
             _specialCharacters.Add("shy", char.ConvertFromUtf32(173));
             _specialCharacters.Add("macr", char.ConvertFromUtf32(175));
             _specialCharacters.Add("hibar", char.ConvertFromUtf32(175));
             _specialCharacters.Add("deg", char.ConvertFromUtf32(176));
             _specialCharacters.Add("plusmn", char.ConvertFromUtf32(177));
             _specialCharacters.Add("sup2", char.ConvertFromUtf32(178));
             _specialCharacters.Add("sup3", char.ConvertFromUtf32(179));
             _specialCharacters.Add("acute", char.ConvertFromUtf32(180));
             _specialCharacters.Add("micro", char.ConvertFromUtf32(181));
             _specialCharacters.Add("para", char.ConvertFromUtf32(182));
             _specialCharacters.Add("middot", char.ConvertFromUtf32(183));
             _specialCharacters.Add("cedil", char.ConvertFromUtf32(184));
             _specialCharacters.Add("sup1", char.ConvertFromUtf32(185));
             _specialCharacters.Add("ordm", char.ConvertFromUtf32(186));
             _specialCharacters.Add("raquo", char.ConvertFromUtf32(187));
             _specialCharacters.Add("frac14", char.ConvertFromUtf32(188));
             _specialCharacters.Add("frac12", char.ConvertFromUtf32(189));
             _specialCharacters.Add("frac34", char.ConvertFromUtf32(190));
             _specialCharacters.Add("iquest", char.ConvertFromUtf32(191));
             _specialCharacters.Add("Agrave", char.ConvertFromUtf32(192));
             _specialCharacters.Add("Aacute", char.ConvertFromUtf32(193));
             _specialCharacters.Add("Acirc", char.ConvertFromUtf32(194));
             _specialCharacters.Add("Atilde", char.ConvertFromUtf32(195));
             _specialCharacters.Add("Auml", char.ConvertFromUtf32(196));
             _specialCharacters.Add("Aring", char.ConvertFromUtf32(197));
             _specialCharacters.Add("AElig", char.ConvertFromUtf32(198));
             _specialCharacters.Add("Ccedil", char.ConvertFromUtf32(199));
             _specialCharacters.Add("Egrave", char.ConvertFromUtf32(200));
             _specialCharacters.Add("Eacute", char.ConvertFromUtf32(201));
             _specialCharacters.Add("Ecirc", char.ConvertFromUtf32(202));
             _specialCharacters.Add("Euml", char.ConvertFromUtf32(203));
             _specialCharacters.Add("Igrave", char.ConvertFromUtf32(204));
             _specialCharacters.Add("Iacute", char.ConvertFromUtf32(205));
             _specialCharacters.Add("Icirc", char.ConvertFromUtf32(206));
             _specialCharacters.Add("Iuml", char.ConvertFromUtf32(207));
             _specialCharacters.Add("ETH", char.ConvertFromUtf32(208));
             _specialCharacters.Add("Ntilde", char.ConvertFromUtf32(209));
             _specialCharacters.Add("Ograve", char.ConvertFromUtf32(210));
             _specialCharacters.Add("Oacute", char.ConvertFromUtf32(211));
             _specialCharacters.Add("Ocirc", char.ConvertFromUtf32(212));
             _specialCharacters.Add("Otilde", char.ConvertFromUtf32(213));
             _specialCharacters.Add("Ouml", char.ConvertFromUtf32(214));
             _specialCharacters.Add("times", char.ConvertFromUtf32(215));
             _specialCharacters.Add("Oslash", char.ConvertFromUtf32(216));
             _specialCharacters.Add("Ugrave", char.ConvertFromUtf32(217));
             _specialCharacters.Add("Uacute", char.ConvertFromUtf32(218));
             _specialCharacters.Add("Ucirc", char.ConvertFromUtf32(219));
             _specialCharacters.Add("Uuml", char.ConvertFromUtf32(220));
             _specialCharacters.Add("Yacute", char.ConvertFromUtf32(221));
             _specialCharacters.Add("THORN", char.ConvertFromUtf32(222));
             _specialCharacters.Add("szlig", char.ConvertFromUtf32(223));
             _specialCharacters.Add("agrave", char.ConvertFromUtf32(224));
             _specialCharacters.Add("aacute", char.ConvertFromUtf32(225));
             _specialCharacters.Add("acirc", char.ConvertFromUtf32(226));
             _specialCharacters.Add("atilde", char.ConvertFromUtf32(227));
             _specialCharacters.Add("auml", char.ConvertFromUtf32(228));
             _specialCharacters.Add("aring", char.ConvertFromUtf32(229));
             _specialCharacters.Add("aelig", char.ConvertFromUtf32(230));
             _specialCharacters.Add("ccedil", char.ConvertFromUtf32(231));
             _specialCharacters.Add("egrave", char.ConvertFromUtf32(232));
             _specialCharacters.Add("eacute", char.ConvertFromUtf32(233));
             _specialCharacters.Add("ecirc", char.ConvertFromUtf32(234));
             _specialCharacters.Add("euml", char.ConvertFromUtf32(235));
             _specialCharacters.Add("igrave", char.ConvertFromUtf32(236));
             _specialCharacters.Add("iacute", char.ConvertFromUtf32(237));
             _specialCharacters.Add("icirc", char.ConvertFromUtf32(238));
             _specialCharacters.Add("iuml", char.ConvertFromUtf32(239));
             _specialCharacters.Add("eth", char.ConvertFromUtf32(240));
             _specialCharacters.Add("ntilde", char.ConvertFromUtf32(241));
             _specialCharacters.Add("ograve", char.ConvertFromUtf32(242));
             _specialCharacters.Add("oacute", char.ConvertFromUtf32(243));
             _specialCharacters.Add("ocirc", char.ConvertFromUtf32(244));
             _specialCharacters.Add("otilde", char.ConvertFromUtf32(245));
             _specialCharacters.Add("ouml", char.ConvertFromUtf32(246));
             _specialCharacters.Add("divide", char.ConvertFromUtf32(247));
             _specialCharacters.Add("oslash", char.ConvertFromUtf32(248));
             _specialCharacters.Add("ugrave", char.ConvertFromUtf32(249));
             _specialCharacters.Add("uacute", char.ConvertFromUtf32(250));
             _specialCharacters.Add("ucirc", char.ConvertFromUtf32(251));
             _specialCharacters.Add("uuml", char.ConvertFromUtf32(252));
             _specialCharacters.Add("yacute", char.ConvertFromUtf32(253));
             _specialCharacters.Add("thorn", char.ConvertFromUtf32(254));
             _specialCharacters.Add("yuml", char.ConvertFromUtf32(255));
             _specialCharacters.Add("lsquo", char.ConvertFromUtf32(8216));
             _specialCharacters.Add("rsquo", char.ConvertFromUtf32(8217));
             _specialCharacters.Add("sbquo", char.ConvertFromUtf32(8218));
             _specialCharacters.Add("ldquo", char.ConvertFromUtf32(8220));
             _specialCharacters.Add("rdquo", char.ConvertFromUtf32(8221));
             _specialCharacters.Add("bdquo", char.ConvertFromUtf32(8222));
             _specialCharacters.Add("dagger", char.ConvertFromUtf32(8224));
             _specialCharacters.Add("Dagger", char.ConvertFromUtf32(8225));
             _specialCharacters.Add("permil", char.ConvertFromUtf32(8240));
             _specialCharacters.Add("lsaquo", char.ConvertFromUtf32(8249));
             _specialCharacters.Add("rsaquo", char.ConvertFromUtf32(8250));
             _specialCharacters.Add("spades", char.ConvertFromUtf32(9824));
             _specialCharacters.Add("clubs", char.ConvertFromUtf32(9827));
             _specialCharacters.Add("hearts", char.ConvertFromUtf32(9829));
             _specialCharacters.Add("diams", char.ConvertFromUtf32(9830));
             _specialCharacters.Add("oline", char.ConvertFromUtf32(8254));
             _specialCharacters.Add("larr", char.ConvertFromUtf32(8592));
             _specialCharacters.Add("uarr", char.ConvertFromUtf32(8593));
             _specialCharacters.Add("rarr", char.ConvertFromUtf32(8594));
             _specialCharacters.Add("darr", char.ConvertFromUtf32(8595));
             _specialCharacters.Add("trade", char.ConvertFromUtf32(8482));
        }

        /// <summary>
        /// Decodes character references in two passes, then deletes whatever still looks like one.
        /// The loop copies the text between numeric matches and appends each decoded character; for
        /// example, "a&amp;#65;b" becomes "aAb".
        /// </summary>
        private string SpecialCharactersProcessed(string source)
        {
            StringBuilder letters = new StringBuilder();

            int lastIndex = 0;
            Match match = HtmlStripper.SpecialCharacterMatcher.Match(source);
            while (match.Success)
            {
                letters.Append(source.Substring(lastIndex, match.Index - lastIndex));
                lastIndex = match.Index + match.Length;

                Group group = match.Groups["code"];
                if (group.Success)
                {
                    // A code too long for int or above 0x10FFFF is dropped; values up to 0xFFFF,
                    // surrogates included, are appended as single chars so surrogate pairs combine.
                    int value;
                    if (int.TryParse(group.Value, out value) && value <= 0x10FFFF)
                    {
                        letters.Append(value <= 0xFFFF ? ((char)value).ToString() : char.ConvertFromUtf32(value));
                    }
                }

                // The search resumes at the end of the consumed reference, so a character produced
                // by decoding is never matched again in this loop.
                match = HtmlStripper.SpecialCharacterMatcher.Match(source, lastIndex);
            }


            // Copies the tail after the last match; with no match at all, this copies the whole
            // string.
            if (lastIndex < source.Length)
            {
                letters.Append(source.Substring(lastIndex));
            }

            string result = letters.ToString();

            // The named pass runs on the numeric output, so "&#38;lt;" first becomes "&lt;" and
            // then "<". Keys hold only letters and digits, so building a pattern from them needs
            // no escaping. Matching is case-sensitive, so "&AMP;" isn't decoded here.
            foreach (string key in HtmlStripper._specialCharacters.Keys)
            {
                string pattern = "&" + key + ";";
                string str = _specialCharacters[key];

                result =
                    Regex.Replace(result, pattern, str);
            }

            // Getting rid of all other special characters

            result =
                Regex.Replace(result, "&(.{2,6});", string.Empty, RegexOptions.IgnoreCase);

            // Before returning, "&" followed by any two to six characters (spaces included) and
            // ";" has been removed, ignoring case, so "&AMP;" and "&#x41;" both vanish.
            return result;
        }

        /// <summary>
        /// Steps run in a fixed order that later steps rely on; for example, entities are decoded
        /// only after tags are stripped, so "&amp;lt;b&amp;gt;" survives as the text "&lt;b&gt;". A
        /// null source throws, and an empty one returns empty.
        /// </summary>
        public string Process(string source)
        {
            string result = source;

            // Both \r and \n become spaces before space collapsing runs, so with
            // RemoveRepeatingSpaces on, "a\r\nb" ends as "a b". When this is off, source breaks
            // reach the later \n-to-\r step instead.
            if (RemoveLineBreaks)
            {
                result = result.Replace("\r", " ");
                result = result.Replace("\n", " ");
            }

            // Tabs are deleted, not turned into spaces, so "a\tb" becomes "ab".
            if (RemoveTabs)
            {
                result = result.Replace("\t", string.Empty);
            }

            // Collapses runs of the plain space character only. Tabs are untouched, and a space
            // decoded later from "&nbsp;" can again sit beside another space.
            if (RemoveRepeatingSpaces)
            {
                result = Regex.Replace(result, "( )+", " ");
            }

            //Removing Head
            if (RemoveHead)
            {
                // The first two replacements rewrite opening and closing head tags that have
                // attributes or stray spaces to bare "<head>" and "</head>", so the third pattern
                // can match them literally.
                result =
                     Regex.Replace(result, "<( )*head([^>])*>", "<head>",
                     RegexOptions.IgnoreCase);

                result =
                      Regex.Replace(result, "(<( )*(/)( )*head( )*>)",
                     "</head>",
                     RegexOptions.IgnoreCase);

                // Without RegexOptions.Singleline, "." doesn't cross "\n", so a head block
                // spanning lines is kept unless RemoveLineBreaks has already flattened it. The
                // greedy ".*" takes everything from the first <head> to the last </head> on a
                // line.
                result =
                      Regex.Replace(result, "(<head>).*(</head>)", string.Empty,
                     RegexOptions.IgnoreCase);
            }

            //Removing Scripts
            if (RemoveScripts)
            {
                // Normalizes script tags the same way as head tags, so the removal below can match
                // the literal pair.
                result =
                     Regex.Replace(result, "<( )*script([^>])*>", "<script>",
                     RegexOptions.IgnoreCase);

                result =
                      Regex.Replace(result, "(<( )*(/)( )*script( )*>)",
                     "</script>",
                     RegexOptions.IgnoreCase);

                // The same single-line rule applies to scripts; the lazy ".*?" removes each
                // script block separately.
                result =
                      Regex.Replace(result, "(<script>).*?(</script>)", string.Empty,
                     RegexOptions.IgnoreCase);
            }


            //Removing Styles
            if (RemoveStyles)
            {
                result =
                     Regex.Replace(result, "<( )*style([^>])*>", "<style>",
                     RegexOptions.IgnoreCase);

                result =
                      Regex.Replace(result, "(<( )*(/)( )*style( )*>)", "</style>",
                     RegexOptions.IgnoreCase);

                // Greedy like the head removal: with two style blocks on one line, the text
                // between them is removed too.
                result =
                      Regex.Replace(result, "(<style>).*(</style>)", string.Empty,
                     RegexOptions.IgnoreCase);
            }

            // Each opening <td>, with or without attributes, becomes a tab; closing tags are left
            // for the generic tag removal.
            if (ProcessTableCells)
            {
                result =
                    Regex.Replace(result, "<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase);
            }


            // Matches <br>, <br/> and variants with spaces. A br tag carrying attributes isn't
            // matched, so the generic removal drops it without adding a break.
            if (ProcessBr)
            {
                result =
                    Regex.Replace(result, "<( )*br( )*(/)?( )*>", "\r", RegexOptions.IgnoreCase);
            }

            // Only a bare <li> with optional spaces becomes a break; <li class=...> is removed
            // without one.
            if (ProcessLi)
            {
                result =
                    Regex.Replace(result, "<( )*li( )*>", "\r", RegexOptions.IgnoreCase);
            }

            // Opening div tags become two breaks; the collapsing step later shortens longer runs.
            if (ProcessDiv)
            {
                result =
                     Regex.Replace(result, "<( )*div([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            }

            // Opening tr tags, with any attributes, become two breaks.
            if (ProcessTableRows)
            {
                result =
                     Regex.Replace(result, "<( )*tr([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            }

            // The pattern accepts any tag name that starts with p, so <pre> and <param> also
            // become two breaks.
            if (ProcessParagraph)
            {
                result =
                     Regex.Replace(result, "<( )*p([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            }


            // Remove all other tags
            result =
                Regex.Replace(result, @"<[^>]*>", string.Empty,
                RegexOptions.IgnoreCase);

            // Runs after every tag is gone, so decoded "<" and ">" characters remain as text.
            if (ProcessSpecialCharacters)
            {
                result = SpecialCharactersProcessed(result);
            }

            // Applied whatever the flags are, so every \n, whether from the source or from a
            // decoded reference, becomes \r. With RemoveLineBreaks off, "a\r\nb" turns into
            // "a\r\rb".
            result = result.Replace("\n", "\r");

            //Removing extra breaklines
            if (RemoveExtraLineBreaks)
            {
                // Removes spaces sitting between two separators (\r or \t), so lines that held
                // only spaces become adjacent breaks; for example, "\r  \r" becomes "\r\r".
                result = Regex.Replace(result, @"(\r)( )+(\r)", "\r\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\t)", "\t\t", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\t)( )+(\r)", "\t\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)( )+(\t)", "\r\t", RegexOptions.IgnoreCase);
                // Tabs between two breaks are dropped, and a run of tabs after a break shrinks to
                // one, so "\r\t\t\tx" becomes "\r\tx".
                result = Regex.Replace(result, @"(\r)(\t)+(\r)", "\r\r", RegexOptions.IgnoreCase);
                result = Regex.Replace(result, @"(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase);

                // Each pass widens the searched run by one character and replaces it with two
                // breaks or four tabs. For example, five breaks become four in the first pass
                // (three replaced by two, two left over) and two in the second. The loop bound
                // re-reads result.Length, which shrinks as the replacements shorten the string.
                string breaks = "\r\r\r";
                string tabs = "\t\t\t\t\t";
                for (int index = 0; index < result.Length; index++)
                {
                    result = result.Replace(breaks, "\r\r");
                    result = result.Replace(tabs, "\t\t\t\t");

                    breaks += "\r";
                    tabs += "\t";
                }
            }

            return result;
        }
    }
}
