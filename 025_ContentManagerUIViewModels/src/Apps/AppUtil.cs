/*
 * Turns condition text into a DataModel.BooleanValue by JSON parsing and judges whether that text
 * is acceptable. CheckConditionText relies on GetCondition, and the compiled regex is the only
 * state either one keeps.
 */
using ZalvaTro.Serialization;
using System.Text.RegularExpressions;
using JsonParser = ZalvaTro.Serialization.ContentFeedJsonSerializer;

namespace ContentManager.UI.ViewModels.Apps
{
    static public class AppUtil
    {
        /// <summary>
        /// Matches text whose first non-space characters are an opening brace followed by a double
        /// quote, such as "  { \"x\"". Only text shaped like a JSON object with a key reaches the
        /// parser; anything else leaves the result null.
        /// </summary>
        static private readonly Regex _jsonRegex = new Regex(@"^\s*\{\s*""", RegexOptions.Compiled);


        static public DataModel.BooleanValue GetCondition(string conditionText)
        {
            DataModel.BooleanValue condition = null;

            if(!string.IsNullOrWhiteSpace(conditionText))
            {
                if(_jsonRegex.IsMatch(conditionText))
                {
                    JsonParser.TryParseJsonString(conditionText, out condition);
                }
            }

            return condition;
        }


        static public bool CheckConditionText(string conditionText)
        {
            bool jsonValid = true;

            if (!string.IsNullOrWhiteSpace(conditionText))
            {
                var condition = GetCondition(conditionText);
                // Non-empty text counts as valid only when it parses. For example, "[1]" fails the
                // regex and gives false, while blank text stays valid.
                jsonValid = (condition != null);
            }

            return jsonValid;
        }
    }
}
