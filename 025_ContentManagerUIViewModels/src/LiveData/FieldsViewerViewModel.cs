/*
 * Shows whether any band of the layout editor has visible fields and offers a command that asks
 * for a new field. It subscribes to every band present at construction, and each band change to
 * HasVisibleFields or VisibleFields recomputes the flag across all bands. Cleanup unsubscribes
 * from the same band list.
 */
using ContentManager.UI.ViewModels.LiveData.Messages;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public class FieldsViewerViewModel :
		LayoutViewModelBase
	{
		private bool _hasVisibleFields;

		public FieldsViewerViewModel(LayoutSettings settings, ILayoutEditorViewModel editorViewModel) :
			base(settings)
		{
			this.EditorViewModel = editorViewModel ?? throw new System.ArgumentNullException(nameof(editorViewModel));
			foreach (var band in this.EditorViewModel.BandViewModels)
				band.PropertyChanged += Band_PropertyChanged;

			this.AddFieldCommand = new RelayCommand(AddField);
		}

		public ILayoutEditorViewModel EditorViewModel { get; }

		[UndoIgnoreProperty]
		public bool HasVisibleFields
		{
			get => _hasVisibleFields;
			set => Set(ref _hasVisibleFields, value);
		}

		public IRelayCommand AddFieldCommand { get; }

		private void AddField()
		{
			this.Messenger.Send(new CreateNewFieldMessage(), this.Settings.MessengerId);
		}

		private void Band_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(BandEditorViewModel.HasVisibleFields)) ||
				e.PropertyName.Equals(nameof(BandEditorViewModel.VisibleFields)))
			{
				// The flag is recomputed over all bands rather than taken from the sender, so it
				// turns false only when every band has no visible fields.
				this.HasVisibleFields = this.EditorViewModel.BandViewModels.Any(band => band.HasVisibleFields);
			}
		}

		public override void Cleanup()
		{
			// Unsubscribes from the band list as it stands now; bands added later were never
			// subscribed.
			foreach (var band in this.EditorViewModel.BandViewModels)
				band.PropertyChanged -= Band_PropertyChanged;
			base.Cleanup();
		}
	}
}
