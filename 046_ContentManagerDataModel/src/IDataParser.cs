/*
 * Parser whose data format can be read and replaced.
 */
namespace ContentManager.DataModel
{
	public interface IDataParser
	{
		DataFormat DataFormat { get; set; }
	}
}
