/*
 * Zip code value and its variable name, both settable.
 */
namespace ContentManager.DataModel
{
	public interface IZipCode
	{
		string ZipCode { get; set; }
		string ZipCodeVariableName { get; set; }
	}
}
