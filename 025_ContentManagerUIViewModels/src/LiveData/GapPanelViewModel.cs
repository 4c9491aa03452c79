/*
 * Wraps a margin resize in one undo transaction: ResizeStarting opens it and ResizeStopped commits
 * it, so the two must be called in pairs.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.Base;
using Infragistics.Undo;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class GapPanelViewModel :
		ViewModelUndoBase
	{
		public GapPanelViewModel(LayoutSettings settings) :
			base(settings?.UndoManager)
		{ }

		public void ResizeStarting()
		{
			StartUndoTransaction("Margin Resizing");
		}

		public void ResizeStopped()
		{
			CommitUndoTransaction();
		}
	}
}
