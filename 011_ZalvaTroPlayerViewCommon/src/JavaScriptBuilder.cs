/*
 * Accumulates JavaScript snippets in one buffer that callers read back as a single script with
 * ToString; HasContent tells whether anything was appended.
 */
using System.Data.SqlTypes;
using System.Text;
using System.Text.Json;

namespace ZalvaTro.PlayerViewCommon
{
    public class JavaScriptBuilder
    {
        private readonly StringBuilder _script = new StringBuilder();

        public JavaScriptBuilder() { }

        public bool HasContent => _script.Length > 0;

        public override string ToString() =>
            _script.ToString();

        public void RemoveScrollbars()
        {
            var body = @"
if (document) {
    if (document.body) {
        document.body.style.overflow = 'hidden';
    }
}";
            _script.AppendLine(body);
        }

        public void RemoveElements(IEnumerable<string> ids)
        {
            // The ids are embedded as a JSON array literal, so quotes in an id are escaped; e.g.
            // ["a","b"] sets elements a and b to hidden, which keeps their layout space.
            _script.AppendLine("var ids = " + Json(ids.ToArray()) + ";");

            var body = @"
ids.forEach(function(id) {
    var el = document.getElementById(id);
    if (el) { el.style.visibility = 'hidden'; }
});";

            _script.AppendLine(body);
        }

        private string Json(object obj) => JsonSerializer.Serialize(obj);
    }
}
