using System;
using System.IO;

namespace ContentPlayerService
{
	/// <summary>
	/// Manages finding a deployment invite code to register.
	/// </summary>
	class InviteCodeFinder
	{
		private readonly string _inviteCodePath;

		#region Properties

		/// <summary>
		/// Gets the found invite code or <see langword="null"/>
		/// if no invite code has been found.
		/// </summary>
		public string InviteCode { get; private set; }

		/// <summary>
		/// Gets whether the invite code found is a valid invite code.
		/// </summary>
		public bool HasInviteCode => !string.IsNullOrEmpty(InviteCode);

		#endregion

		#region Constructor

		public InviteCodeFinder(string inviteCodePath)
		{
			// An empty path is rejected here too, with the same exception type as null.
			if (string.IsNullOrEmpty(inviteCodePath))
				throw new ArgumentNullException(nameof(inviteCodePath));

			_inviteCodePath = inviteCodePath;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Performs setup operations.
		/// </summary>
		public void Initialize()
		{
			InviteCode = FindInviteCode();
		}

		private string FindInviteCode()
		{
			// A missing file is expected and returns null without logging; any other failure is
			// logged, and both leave HasInviteCode false.
			try
			{
				using (FileStream fileStream = File.OpenRead(_inviteCodePath))
				using (StreamReader reader = new StreamReader(fileStream))
				{
					// At most 10 characters are read and then trimmed, and only a 6-character
					// result is accepted. For example, "ABC123\r\n" becomes "ABC123" and is
					// returned, while a 10-character code is rejected.
					char[] buffer = new char[10];
					int charsRead = reader.Read(buffer, 0, buffer.Length);
					string inviteCode = new string(buffer, 0, charsRead).Trim();

					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("InviteCodeFinder: read the value \"" + inviteCode + "\"");
					}

					if (inviteCode.Length == 6)
						return inviteCode;
				}
			}
			catch (FileNotFoundException)
			{
				// No invite code found. Just swallow this exception.
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error searching for invite code file.", ex);
			}

			return null;
		}

		/// <summary>
		/// Tries to delete the invite code file.
		/// </summary>
		public void DeleteFile()
		{
			try
			{
				if (!string.IsNullOrEmpty(_inviteCodePath))
				{
					File.Delete(_inviteCodePath);
				}
			}
			catch
			{
				// Not a problem
			}
		}

		#endregion
	}
}
