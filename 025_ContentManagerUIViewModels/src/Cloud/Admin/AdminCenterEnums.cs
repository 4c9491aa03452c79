/*
 * Kinds of admin operation and of dialog to show.
 */
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
	public enum OperationType
	{
		ActivationLinkSent,
		Add,
		Edit,
		Delete
	}

	public enum ShowDialogType
	{
		History,
		Activity,
		Permissions
	}
}
