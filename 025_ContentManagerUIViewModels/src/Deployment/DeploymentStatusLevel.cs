/*
 * Defines the level of one deployment status line and the view model for that line. Its level is
 * fixed when the item is created, and its short and full messages notify bound views when they
 * change.
 */
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Deployment;

public enum DeploymentStatusLevel
{
	Success,
	Warning,
	Error,
	Finale
}

public class DeploymentStatusItemViewModel : MvvmViewModelBase
{
	private readonly DeploymentStatusLevel _level;
	private string _message;
	private string _fullMessage;

	public DeploymentStatusLevel Level
	{
		get => _level;
		init => SetProperty(ref _level, value);
	}

	public string Message { get => _message; set { SetProperty(ref _message, value); } }
	public string FullMessage { get => _fullMessage; set { SetProperty(ref _fullMessage, value); } }
}
