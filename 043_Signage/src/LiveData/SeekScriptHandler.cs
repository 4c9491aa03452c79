/*
 * Turns script arguments into SeekEventArgs for a live data player. If the first argument contains
 * the name-value separator, it becomes a field seek holding the parsed name/value pairs. Otherwise
 * it must be a page keyword, and an unknown keyword is logged and rejected. In both successful
 * cases, CanWrap comes from the arguments, with the player's default as fallback.
 */
using System;
using System.Collections.Generic;

namespace Signage.LiveData
{
    public class SeekScriptHandler
    {
        private readonly LiveDataPlayer _player;

        public SeekScriptHandler(LiveDataPlayer player)
        {
            if (player == null)
            {
                // Rejecting null here lets TryCreate read the player's DefaultCanWrap without
                // checking for null.
                throw new ArgumentNullException("player");
            }
            _player = player;
        }

        public bool TryCreate(string[] args, out SeekEventArgs result)
        {
            result = null;
            // For null or empty arguments, the method returns false and result stays null.
            if (args == null || args.Length == 0) { return false; }

            bool canWrap = Signage.Contents.ScriptHandler.ParseCanWrap(args, _player.DefaultCanWrap);

            string firstArg = args[0];
            // The separator test runs before keyword matching, so an argument containing the
            // separator is never treated as a keyword.
            if (firstArg.Contains(ContentManager.DataModel.DynamicUrl.NameValueSeparator))
            {
                var fieldNameValuePairs = SeekFieldsFromText(firstArg);
                result = new SeekEventArgs(SeekOperation.FieldNameValue);
                result.SetFieldNameAndValues(fieldNameValuePairs);
            }
            else
            {
                var maybeOperation = TextToOperation(firstArg);
                if (!maybeOperation.HasValue)
                {
                    Logging.Logger.WarnFormat("Live Data player Seek: Didn't understand seek argument \"{0}\". Using default value.", firstArg);
                    // result is still null on this path, so callers must check the return value.
                    return false;
                }

                result = new SeekEventArgs(maybeOperation.Value);
            }
            result.CanWrap = canWrap;
            return true;
        }

        private static SeekOperation? TextToOperation(string seekText)
        {
            // Matching ignores case, and several aliases map to the same operation, such as "rew"
            // and "back" for the previous page.
            switch (seekText.ToLowerInvariant())
            {
                case "first":
                    return SeekOperation.FirstPage;

                case "last":
                    return SeekOperation.LastPage;

                case "prev":
                case "back":
                case "rew":
                    return SeekOperation.PrevPage;

                case "forth":
                case "next":
                case "ff":
                    return SeekOperation.NextPage;

                default:
                    return null;
            }
        }

        private static IDictionary<string, string> SeekFieldsFromText(string seekText)
        {
            var result = new Dictionary<string, string>();

            var queryPairs = seekText.Split(new[] { ContentManager.DataModel.DynamicUrl.QueryPairSeparator },
                                            StringSplitOptions.None);
            foreach (var queryPair in queryPairs)
            {
                var nameAndValue = queryPair.Split(new[] { ContentManager.DataModel.DynamicUrl.NameValueSeparator },
                                                   StringSplitOptions.None);
                // Segments that do not split into exactly two parts are skipped. Names and values
                // are unescaped only after splitting, so escaped separators survive inside them,
                // and a repeated name keeps its last value.
                if (nameAndValue.Length == 2)
                {
                    var name = Uri.UnescapeDataString(nameAndValue[0]);
                    var value = Uri.UnescapeDataString(nameAndValue[1]);
                    result[name] = value;
                }
            }

            return result;
        }
    }
}
