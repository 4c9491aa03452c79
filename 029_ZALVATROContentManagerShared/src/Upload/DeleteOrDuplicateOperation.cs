/*
 * Two upload operations with fixed values: Delete is 0 and Duplicate is 1.
 */
namespace ZALVATRO.ContentManagerShared.Upload
{
	public enum DeleteOrDuplicateOperation
	{
		Delete = 0,
		Duplicate = 1
	}
}
