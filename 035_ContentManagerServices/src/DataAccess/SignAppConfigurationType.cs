/*
 * SQL Server versions of the XML-column types, one per DataModel class. They keep the default
 * IsSqlServer of true, so the column is declared with the Xml type; that flag is the only
 * difference from their MySQL counterparts.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.Services.DataAccess
{
	public class SignAppConfigurationType : BaseLevelXmlType<SignAppConfiguration>
	{
		/// <summary>
		/// Casts the base result as the MySQL version does; a null column stays null.
		/// </summary>
		public override object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
		{
			var obj = base.NullSafeGet(rs, names, session, owner);
			return obj as SignAppConfiguration;
		}
	}

	public class WorkflowType : BaseLevelXmlType<Workflow> { }
	public class WorkflowSettingsType : BaseLevelXmlType<WorkflowSettings> { }
	public class DatabaseDefaultContentSettingsType : BaseLevelXmlType<DatabaseDefaultContentSettings> { }
	public class ChartLayoutType : BaseLevelXmlType<DataModel.ChartLayout> { }
}
