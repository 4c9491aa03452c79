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
}
