/*
 * Holds the state that a busy overlay binds to: whether it shows, its text, a delay before it
 * appears, and its text and background colours. Each property setter goes through SetProperty, so
 * bound views are notified of changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Controls
{
	public class BusyPanelViewModel : MvvmViewModelBase
	{
		private bool _isBusy;
		private string _busyText;
		private TimeSpan _displayAfter;
		/// <summary>
		/// White text on a gray background applies until a caller or binding sets TextColor or
		/// BusyBackgroundColor.
		/// </summary>
		public Color _textColor = Colors.White;
		public Color _busyBackgroundColor = Colors.Gray;

		public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }
		public string BusyText { get => _busyText; set => SetProperty(ref _busyText, value); }
		public TimeSpan DisplayAfter { get => _displayAfter; set => SetProperty(ref _displayAfter, value); }
		public Color TextColor { get => _textColor; set => SetProperty(ref _textColor, value); }
		public Color BusyBackgroundColor { get => _busyBackgroundColor; set => SetProperty(ref _busyBackgroundColor, value); }
	}
}
