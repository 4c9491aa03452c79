/*
 * Masks credential values in a connection string by overwriting each value character with an
 * asterisk, so the length and layout stay the same. For each keyword, only the first
 * case-insensitive "keyword=" match is masked.
 */
using System;
using System.Text;

namespace ContentManager.UI.Utilities
{
	public static class ConnectionUtil
	{
		/// <summary>
		/// Mask credentials of the given connection string (Example: user and password)
		/// </summary>
		/// <param name="connectionString">Connection string</param>
		/// <returns>Returns masked connection string</returns>
		public static string MaskCredentials(string connectionString)
		{
			// Characters are only replaced, never inserted or removed, so indexes found in
			// connectionString stay valid in the builder.
			var sb = new StringBuilder(connectionString);

			if (connectionString != null)
			{
				foreach (string keyword in new[] {
					"Password",
					"Pwd",
					"AccountKey",
					"Uid",
					"UserId",
					"User ID",
					"AccountName"
				})
				{
					int keywordIndex = connectionString.IndexOf(keyword + "=", StringComparison.InvariantCultureIgnoreCase);

					if (keywordIndex >= 0)
					{
						int endIdx = keywordIndex + keyword.Length + 1;

						bool checkForClosingQuote = connectionString.Length > endIdx && connectionString[endIdx] == '"';

						if (checkForClosingQuote)
							endIdx = endIdx + 1;

						// Masking stops at ';', or at the closing quote for a quoted value. For
						// example, "Server=x;Password=abc;" becomes "Server=x;Password=***;".
						while (endIdx < connectionString.Length)
						{
							if (connectionString[endIdx] == '"' && checkForClosingQuote ||
								connectionString[endIdx] == ';' && !checkForClosingQuote)
								break;

							sb[endIdx] = '*';
							endIdx = endIdx + 1;
						}
					}
				}
			}
			return sb.ToString();
		}
	}
}
