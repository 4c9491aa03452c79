/*
 * Hashes a LockInfo by combining its time, its user id, a hash of the user name and computer
 * strings, and a hash of its connection info.
 */
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;

namespace ContentManager.Services.WebApiDataService
{
	public class LockInfoHashCodeAdapter : BaseHashCodeAdapter
	{
		private readonly LockInfo _lockInfo;

		public LockInfoHashCodeAdapter(LockInfo lockInfo)
		{
			_lockInfo = lockInfo;
		}

		public override int GetValuesHashCode()
		{
			var stringsHashCode = HashHelper.GetDeterministicHashCode(new[] { _lockInfo.UserName, _lockInfo.Computer });
			var connectionInfoHashCode = GetValuesHashCode(_lockInfo.ConnectionInfo);
			return HashHelper.GetHashCode(_lockInfo.Time, _lockInfo.UserId, stringsHashCode, connectionInfoHashCode);
		}

		/// <summary>
		/// This static overload is picked by its ConnectionInfo parameter; it hashes the three
		/// connection strings together, then adds the storage flag and storage type.
		/// </summary>
		private static int GetValuesHashCode(ConnectionInfo ci)
		{
			var stringsHashCode = HashHelper.GetDeterministicHashCode(new[] { ci.Path, ci.RemoteConnectionKey, ci.RemoteConnectionName });
			return HashHelper.GetHashCode(ci.IsAppDataStorage, ci.StorageType, stringsHashCode);
		}
	}
}
