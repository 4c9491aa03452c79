/*
 * Exposes a read-write pair of data source and data provider names.
 */
namespace ContentManager.UI;

public interface IDataSourceConfiguration
{
    string DataSource { get; set; }
    string DataProvider { get; set; }

}
