/*
 * Enumerates the HTTP verbs Post, Put, Delete and Get.
 */
namespace ContentManager.UI.ViewModels.Cloud
{
	public enum RestMethod
	{
		Post,
		Put,
		Delete,
		Get
	}
}
