/*
 * Converts CloudAppJson to and from JSON with default System.Text.Json settings, so property names
 * match as declared and are case-sensitive. FromJson rebuilds the caches after reading, so they
 * also hold when Groups was absent from the text.
 */
using System.Text.Json;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Serialization
{
    public static class JsonBuilder
    {
        public static string ToJson(CloudAppJson cloudAppDefinition)
            => JsonSerializer.Serialize(cloudAppDefinition);

        public static CloudAppJson FromJson(string json)
        {
            var def = JsonSerializer.Deserialize<CloudAppJson>(json);
            def.RebuildCache();
            return def;
        }
    }
}
