/*
 * Exposes undo and redo commands over an Infragistics UndoManager. Each command steps one unit and
 * is enabled only while the manager reports that it can. Any property change on the manager
 * re-queries both commands, and Refresh does the same on demand. A third command, enabled only
 * while debug logging is on, writes the undo and redo histories to the log.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Infragistics.Undo;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;

namespace ContentManager.UI.ViewModels.Controls
{
	public class UndoButtonsViewModel : MvvmViewModelBase
	{
		public UndoButtonsViewModel(UndoManager manager)
		{
			Manager = manager ?? throw new ArgumentNullException(nameof(manager));
			UndoCommand = new RelayCommand(() => Manager.Undo(1), () => Manager.CanUndo);
			UndoDumpCommand = new RelayCommand(UndoDump, () => Logging.IsDebugEnabled);
			RedoCommand = new RelayCommand(() => Manager.Redo(1), () => Manager.CanRedo);
			Manager.PropertyChanged += Manager_PropertyChanged;
		}

		private void Manager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UndoCommand.NotifyCanExecuteChanged();
			RedoCommand.NotifyCanExecuteChanged();
		}

		public UndoManager Manager { get; }

		public IRelayCommand UndoCommand { get; }
		public IRelayCommand UndoDumpCommand { get; }
		public IRelayCommand RedoCommand { get; }

		public void Refresh()
		{
			UndoCommand.NotifyCanExecuteChanged();
			RedoCommand.NotifyCanExecuteChanged();
		}

		private void UndoDump()
		{
			if (Manager.CanUndo)
			{
				Logging.Logger.Debug("Undo History:");
				UndoDump(Manager.UndoHistory);
			}

			if (Manager.CanRedo)
			{
				Logging.Logger.Debug("Redo History:");
				UndoDump(Manager.RedoHistory);
			}
		}

		private static void UndoDump(System.Collections.Generic.IEnumerable<UndoHistoryItem> history)
		{
			foreach (var item in history)
			{
				UndoDump(item.Unit, 1, item.ItemType);
			}
		}

		/// <summary>
		/// Prefixes each entry with one dash per nesting level, so children of a top-level
		/// transaction print with "--". It recurses into nested transactions and passes the history
		/// item type down unchanged.
		/// </summary>
		private static void UndoDump(UndoUnit unit, int level, UndoHistoryItemType itemType)
		{
			Logging.Logger.Debug($"{String.Concat(Enumerable.Repeat("-", level))} {unit.GetDescription(itemType, true)}");
			if (unit is UndoTransaction transaction)
			{
				foreach (var u in transaction.Units)
				{
					UndoDump(u, level + 1, itemType);
				}
			}
		}
	}
}
