/*
 * Zoom list entry; equality and hash use only Level, so entries with equal levels match whatever
 * their Name.
 */
namespace ContentManager.UI.ViewModels.Controls;

public class ZoomItem : MvvmViewModelBase
{
	public int Level { get; init; }
	public string? Name { get; init; }

	public override string ToString() => Name;

	public override bool Equals(object? obj) => obj is ZoomItem zoomItem && Level == zoomItem.Level;
	public override int GetHashCode() => Level;
}
