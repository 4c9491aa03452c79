/*
 * Kinds of cloud operation failure, named by verb and cause.
 */
namespace ContentManager.UI.ViewModels.Cloud
{
	public enum OperationError
	{
		Unknown,
		PostConflict,
		PostBadRequest,
		PutNotFound,
		PutBadRequest,
		DeleteNotFound,
		PostQuota
	}
}
