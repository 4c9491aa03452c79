/*
 * Holds one bindable status row, with a severity level, a short message and optional detail text,
 * and raises change notification through Set.
 */
using GalaSoft.MvvmLight;

namespace ContentManager.UI.Deployment
{
	public class DeploymentStatusItemViewModel : ViewModelBase
	{
		public DeploymentStatusItemViewModel()
		{
		}

		private DeploymentStatusLevel _level;
		public DeploymentStatusLevel Level
		{
			get => _level;
			set => Set(ref _level, value);
		}

		private string _message;
		public string Message
		{
			get => _message;
			set => Set(ref _message, value);
		}

		private string _fullMessage;
		public string FullMessage
		{
			get => _fullMessage;
			set => Set(ref _fullMessage, value);
		}
	}
}
