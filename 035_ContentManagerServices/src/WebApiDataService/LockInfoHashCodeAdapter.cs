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
			var stringsHashCode = new[] { _lockInfo.UserName, _lockInfo.Computer }.GetDeterministicHashCode();
			// Lock time, user, names and connection details all count, so re-acquiring a lock
			// changes the hash.
			var connectionInfoHashCode = GetValuesHashCode(_lockInfo.ConnectionInfo);
			return _lockInfo.Time.GetHashCode(_lockInfo.UserId, stringsHashCode, connectionInfoHashCode);
		}

		private static int GetValuesHashCode(ConnectionInfo ci)
		{
			var stringsHashCode = new[] { ci.Path, ci.RemoteConnectionKey, ci.RemoteConnectionName }.GetDeterministicHashCode();
			return ci.IsAppDataStorage.GetHashCode(ci.StorageType, stringsHashCode);
		}
	}
}
