/*
 * MySQL versions of the XML-column types. Each one sets IsSqlServer to false, so BaseXmlType
 * declares a long ansi string column instead of the SQL Server Xml type. Reading and writing still
 * go through the XmlSerializer path in BaseLevelXmlType.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using System.Data.Common;

namespace ContentManager.Services.DataAccess
{
	public class SignAppConfigurationMySqlType : BaseLevelXmlType<SignAppConfiguration>
	{
		protected override bool IsSqlServer { get { return false; } }

		/// <summary>
		/// Returns the base result as SignAppConfiguration; a null column stays null.
		/// </summary>
		public override object NullSafeGet(System.Data.Common.DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner)
		{
			var obj = base.NullSafeGet(rs, names, session, owner);
			return obj as SignAppConfiguration;
		}
	}

	public class WorkflowMySqlType : BaseLevelXmlType<Workflow> { protected override bool IsSqlServer { get { return false; } } }
	public class WorkflowSettingsMySqlType : BaseLevelXmlType<WorkflowSettings> { protected override bool IsSqlServer { get { return false; } } }
	public class DatabaseDefaultContentSettingsMySqlType : BaseLevelXmlType<DatabaseDefaultContentSettings> { protected override bool IsSqlServer { get { return false; } } }
	public class ChartLayoutMySqlType : BaseLevelXmlType<DataModel.ChartLayout> { protected override bool IsSqlServer { get { return false; } } }
}
