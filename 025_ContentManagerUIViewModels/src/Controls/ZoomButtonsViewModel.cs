/*
 * Drives a zoom control over seven fixed zoom steps plus an optional fit-to-screen entry.
 * Commands, the SelectedItem setter and the ZoomLevel property all lead into SetLevel. SetLevel
 * updates the level, Zoom, IsFit and the selected item, then sends a ZoomMessage through the
 * messenger.
 */
using ContentManager.UI.ViewModels.Messages;

namespace ContentManager.UI.ViewModels.Controls;

public class ZoomButtonsViewModel : MvvmViewModelBase
{
	/// <summary>
	/// Index into ZoomLevels; 4 is the 1.0 factor shown as 100%.
	/// </summary>
	public const int DefaultZoomLevel = 4;
	/// <summary>
	/// Sentinel level for fit-to-screen, kept outside the 0 to 6 index range.
	/// </summary>
	public const int FitZoomLevel = int.MinValue;

	public static readonly decimal[] ZoomLevels =
	[
		0.16M,
		0.32M,
		0.5M,
		0.64M,
		1,
		2,
		3
	];

	private int _currentZoomLevel = DefaultZoomLevel;
	private bool _ignoreSelection;
	private ZoomItem? _selectedItem;

	public ZoomButtonsViewModel(bool allowFit)
	{
		var sizes = new List<ZoomItem>
		{
			new() { Level = 0, Name = "16%" },
			new() { Level = 1, Name = "32%" },
			new() { Level = 2, Name = "50%" },
			new() { Level = 3, Name = "64%" },
			new() { Level = 4, Name = "100%" },
			new() { Level = 5, Name = "200%" },
			new() { Level = 6, Name = "300%" }
		};

		if (allowFit)
		{
			sizes.Add(new ZoomItem { Level = FitZoomLevel, Name = "Fit to Screen" });
		}

		Items = sizes;
		// Applies the default level at construction, so Zoom starts at 1 and a message is sent
		// immediately.
		ZoomLevel = _currentZoomLevel;

		ZoomInCommand = new RelayCommand(ZoomIn);
		ZoomOutCommand = new RelayCommand(ZoomOut);
		ZoomActualCommand = new RelayCommand(ZoomActual);
		ZoomTwiceCommand = new RelayCommand(ZoomTwice);
		ZoomThriceCommand = new RelayCommand(ZoomThrice);
	}

	public IEnumerable<ZoomItem> Items { get; }
	public ZoomItem? SelectedItem
	{
		get => _selectedItem;
		set
		{
			// _ignoreSelection is set while SetLevel itself updates SelectedItem, which stops the
			// setter from calling SetLevel again.
			if (SetProperty(ref _selectedItem, value) && _selectedItem != null && !_ignoreSelection)
			{
				ZoomLevel = _selectedItem.Level;
			}
		}
	}

	public bool IsFit { get; private set; }
	public decimal Zoom { get; private set; }

	public int ZoomLevel
	{
		get => _currentZoomLevel;
		set => SetLevel(value);
	}

	public IRelayCommand ZoomInCommand { get; }
	private void ZoomIn()
	{
		// From fit, zooming in jumps to level 5 (200%) and zooming out to level 3 (64%).
		if (ZoomLevel == FitZoomLevel)
		{
			ZoomLevel = 5;
		}
		else
		{
			ZoomLevel++;
		}
	}

	public IRelayCommand ZoomOutCommand { get; }
	private void ZoomOut()
	{
		if (ZoomLevel == FitZoomLevel)
		{
			ZoomLevel = 3;
		}
		else
		{
			ZoomLevel--;
		}
	}

	public IRelayCommand ZoomActualCommand { get; }
	private void ZoomActual() => ZoomLevel = 4;

	public IRelayCommand ZoomTwiceCommand { get; }
	private void ZoomTwice() => ZoomLevel = 5;

	public IRelayCommand ZoomThriceCommand { get; }
	private void ZoomThrice() => ZoomLevel = 6;

	private void SetLevel(int level)
	{
		switch (level)
		{
			// Needs the fit entry, which exists only when the object is constructed with allowFit;
			// otherwise First throws. Zoom keeps its previous value here.
			case FitZoomLevel:
				_currentZoomLevel = FitZoomLevel;
				_ignoreSelection = true;
				SelectedItem = Items.First(i => i.Level == _currentZoomLevel);
				_ignoreSelection = false;
				IsFit = true;
				Messenger.Send(ZoomMessage.Fit, MessengerId);
				break;

			default:
				// Out-of-range levels are ignored, so ZoomIn at 6 or ZoomOut at 0 changes nothing
				// and sends no message.
				if (level >= 0 && level <= ZoomLevels.Length - 1)
				{
					_currentZoomLevel = level;
					Zoom = ZoomLevels[_currentZoomLevel];
					_ignoreSelection = true;
					SelectedItem = Items.FirstOrDefault(i => i.Level == _currentZoomLevel) ?? Items.First();
					_ignoreSelection = false;
					IsFit = false;

					Messenger.Send(new ZoomMessage((double)Zoom), MessengerId);
				}

				break;
		}
	}
}
