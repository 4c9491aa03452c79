/*
 * Reduces a DatabaseInfo to one int. Its two version strings are hashed together first, and that
 * value is combined with the six flag and schema fields in the fixed order shown, so reordering
 * the arguments changes the result.
 */
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;

namespace ContentManager.Services.WebApiDataService
{
	public class DatabaseInfoHashCodeAdapter : BaseHashCodeAdapter
	{
		private readonly DatabaseInfo _databaseInfo;

		public DatabaseInfoHashCodeAdapter(DatabaseInfo databaseInfo)
		{
			_databaseInfo = databaseInfo;
		}

		public override int GetValuesHashCode()
		{
			var stringsHashCode = HashHelper.GetDeterministicHashCode(new[] { _databaseInfo.DatabaseVersion, _databaseInfo.ServiceVersion });
			return HashHelper.GetHashCode(_databaseInfo.ConflictResolutionsSupported, _databaseInfo.ConnectionSchema, _databaseInfo.EmptyRepository, _databaseInfo.MultipleCompaniesStored,
				_databaseInfo.UnsupportedSchema, _databaseInfo.UnsupportedService, stringsHashCode);
		}
	}
}
