using System.Text;

namespace ContentManager.UI.Forms.Utilities;

public static class ConnectionUtil
{
    /// <summary>
    /// Masks the value after each credential key with asterisks, keeping length and separators, so
    /// the string can be shown without exposing secrets. A null input yields an empty string.
    /// </summary>
    public static string MaskCredentials(string connectionString)
    {
        var str = new StringBuilder(connectionString);

        if (connectionString != null)
        {
            foreach (var credential in new[] { "Password", "Pwd", "AccountKey", "Uid", "UserId", "User ID", "AccountName" })
            {
                // The match is case-insensitive, but only the first occurrence of each key is
                // masked.
                var idx = connectionString.IndexOf(credential + "=", System.StringComparison.InvariantCultureIgnoreCase);

                if (idx >= 0)
                {
                    var i = idx + credential.Length + 1;
                    // A quoted value runs to the closing quote, so a semicolon inside quotes is
                    // masked too. An unquoted value ends at the next semicolon or the end of the
                    // string.
                    var quoted = connectionString.Length > i && connectionString[i] == '"';

                    if (quoted)
                        i++;

                    // For example "Pwd=abc;X=1" becomes "Pwd=***;X=1".
                    while (i < connectionString.Length && !(connectionString[i] == '"' && quoted || connectionString[i] == ';' && !quoted))
                    {
                        str[i] = '*';
                        i++;
                    }
                }
            }
        }

        return str.ToString();
    }

    /// <summary>
    /// Makes in the connection string the change that turned <paramref name="oldText"/>, the text
    /// shown for it, into <paramref name="newText"/>. The changed part is taken as typed, and the
    /// rest, masked or not, is kept from the connection string. The mask keeps length and
    /// positions, so the two line up. A null connection string counts as empty.
    /// </summary>
    public static string ApplyMaskedEdit(string connectionString, string oldText, string newText)
    {
        connectionString ??= string.Empty;
        var length = System.Math.Min(oldText.Length, newText.Length);

        var prefix = 0;
        while (prefix < length && oldText[prefix] == newText[prefix])
            prefix++;

        var suffix = 0;
        while (suffix < length - prefix && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
            suffix++;

        // For example "Pwd=abc;X=1" shown as "Pwd=***;X=1" and edited to "Pwd=***;X=2" becomes "Pwd=abc;X=2".
        return connectionString.Substring(0, prefix)
            + newText.Substring(prefix, newText.Length - prefix - suffix)
            + connectionString.Substring(connectionString.Length - suffix);
    }
}
