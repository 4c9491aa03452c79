using System;
using System.Text;
using System.Net;
using System.Linq;


namespace ContentManager.Util
{
	/// <summary>
	/// Minimalistic "Http Authentication scheme" helper.<br /><br />
	/// From http://www.w3.org/Protocols/rfc2617/rfc2617.html<br /><br />
	/// Note that this includes authentication schemes, not authentication methods.
	/// Only the "Basic" scheme is covered.<br /><br />
	/// Usage:<br />
	/// Server side: TryBasic checks the request headers and adds a challenge to the response headers.<br />
	/// Client side: CreateAuthHeader creates the authorization header value.<br />
	/// </summary>
	public class HttpAuthenticator
	{
		/// <summary>
		/// Argument class used as sender of AuthenticateArgs delegate users.
		/// </summary>
		public class BasicArgs: EventArgs
		{
			public readonly string UserName, Password;
			
			public BasicArgs(string userName, string password)
			{
				UserName = userName;
				Password = password;
				Authenticated = false;
			}
			
			
			public bool Authenticated {
				get;
				set;
			}
			
			public object Token {
				get;
				set;
			}
			
		}

		
		private const string BasicPrefix = "Basic ";

		
		
		#region Events
		/// <summary>
		/// Event used to hand over user name and password for authentication
		/// </summary>
		public event EventHandler<BasicArgs> BasicReceived;
		
		protected virtual void OnBasicReceived(BasicArgs e)
		{
			if (BasicReceived != null) {
				BasicReceived(this, e);
			}
		}
		#endregion
		
		
		
		public bool TryBasic(WebHeaderCollection inHeaders, WebHeaderCollection outHeaders, 
		                     string realm, out object token)
		{
			return TryBasic(inHeaders[ HttpRequestHeader.Authorization ], outHeaders, realm, out token);
		}
		
		
		
		public bool TryBasic(string authHeader, WebHeaderCollection outHeaders, string realm, out object token)
		{
			bool result = TryBasicInternal(authHeader, out token);
			
			// if authentication failed, add WWW-Authenticate
			if (!result) {
				// Every failure, malformed header or rejected credentials, adds a challenge so the
				// client can retry.
				outHeaders.Add("WWW-Authenticate", "Basic realm=\"" + realm + "\"");
			}
			
			return result;
		}
		
		
		private bool TryBasicInternal(string authHeader, out object token)
		{
			token = null;
			string userName, password;
			if (!TryParseAuthHeader(authHeader, out userName, out password)) {
				return false;
			}
			
			var args = new BasicArgs(userName, password);
			OnBasicReceived(args);
			// Token is only passed out when a handler set Authenticated; with no subscribers
			// authentication always fails.
			if (args.Authenticated) {
				token = args.Token;
			}
			return args.Authenticated;
		}
		
		
		
		/// <summary>
		/// Parses user name and password from a Basic authorization header value.
		/// </summary>
		/// <param name="authHeader">Value of authorization header, with or without "Basic " prefix</param>
		/// <param name="userName">User name outparam</param>
		/// <param name="password">Password outparam</param>
		public static bool TryParseAuthHeader(string authHeader, 
		                                      out string userName, out string password)
		{
			userName = password = null;
			if (string.IsNullOrEmpty(authHeader)) {
				return false;
			}
			
			// Strip away "Basic " from the beginning of the Auth string
			if (authHeader.StartsWith(BasicPrefix, StringComparison.OrdinalIgnoreCase)) {
				authHeader = authHeader.Substring(BasicPrefix.Length);
			}

			// NOTE: "Base64";UTF8 equals ASCII as long as text doesn't contain exotics
			string[] infos;
			try {
				// Splitting at the first colon only keeps colons that belong to the password; a
				// decoded text without any colon is rejected.
				infos = Encoding.UTF8.GetString(Convert.FromBase64String(authHeader)).Split(new [] { ':' }, 2);
			} catch (FormatException) {
				return false;
			}
			if (infos.Length != 2) {
				return false;
			}

			userName = infos[ 0 ];
			password = infos[ 1 ];
			return true;
		}
		
		
		public static string CreateAuthHeader(string userName, string password)
		{
			// A colon inside userName cannot be told apart from the separator when this header is
			// parsed back.
			return BasicPrefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName 
				+ ":" + password));
		}
	}
}
