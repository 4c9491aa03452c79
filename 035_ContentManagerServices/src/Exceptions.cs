using System;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.Services
{
	/// <summary>
	/// This exception is thrown when we cannot determine if a connection is available
	/// </summary>
	public class ConnectionUnavailableException : Exception
	{
		public ConnectionUnavailableException(ConnectionInfo ci, Exception innerException)
			: base("Connection unavailable: " + ci, innerException)
		{
			ConnInfo = ci;
		}

		/// <summary>
		/// The connection that could not be reached.
		/// </summary>
		public ConnectionInfo ConnInfo { get; private set; }
	}

	public class DatabaseLockedException : Exception
	{
		private readonly LockInfo _lockInfo;

		public DatabaseLockedException(LockInfo lockInfo)
		{
			_lockInfo = lockInfo;
		}

		public override string Message
		{
			// The message comes entirely from LockInfo.ToString(); a null lockInfo makes reading
			// Message throw NullReferenceException.
			get { return _lockInfo.ToString(); }
		}
	}

	[Serializable]
	public class UserDeletedException : ApplicationException
	{
		private readonly Guid _userId;

		public UserDeletedException(Guid userId)
			: this(userId, null)
		{
		}

		/// <summary>
		/// The user id is embedded in the message, for example "User with ID \"&lt;guid&gt;\" no
		/// longer exists.", and is also kept for callers in UserId.
		/// </summary>
		public UserDeletedException(Guid userId, Exception ex)
			: base("User with ID \"" + userId.ToString() + "\" no longer exists.", ex)
		{
			_userId = userId;
		}

		public Guid UserId
		{
			get
			{
				return _userId;
			}
		}
	}
}
