/*
 * Keeps a one-slot clipboard for layout fields, fed by copy and paste messages on the layout's
 * messenger channel. A copy stores either a field's view model or only its text format, depending
 * on the message's IsFormat flag. A paste then either adds a clone of the stored field's item data
 * to a band or applies the stored format to a target field. Cleanup unregisters both handlers.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ZalvaTro.UtilWpf.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	internal class CopyPasteHandler :
		MvvmViewModelBase
	{
		private readonly bool _canPasteBetweenBands;
		private FieldEditorViewModel _copiedField;
		private TextFormat _copiedTextFormat;

		public CopyPasteHandler(LayoutSettings settings, bool canPasteBetweenBands)
		{
			_canPasteBetweenBands = canPasteBetweenBands;
			this.Messenger.Register<CopyPasteHandler, CopyFieldMessage, Guid>(this, settings.MessengerId, (r, m) => r.HandleCopyFieldMessage(m));
			this.Messenger.Register<CopyPasteHandler, PasteFieldMessage, Guid>(this, settings.MessengerId, (r, m) => r.HandlePasteFieldMessage(m));
		}

		public override void Cleanup()
		{
			this.Messenger.UnregisterAll(this);
		}

		private void HandleCopyFieldMessage(CopyFieldMessage message)
		{
			// A copied field and a copied format sit in separate slots, so copying a format leaves
			// the copied field in place, and the reverse.
			if (!message.IsFormat)
			{
				_copiedField = message.ViewModel;
			}
			else
			{
				_copiedTextFormat = message.ViewModel.TextFormat;
			}
		}

		private void HandlePasteFieldMessage(PasteFieldMessage message)
		{
			if (!message.IsFormat && _copiedField != null)
			{
				// Unless pasting between bands is allowed, the paste goes ahead only when the
				// target band's visible fields still contain the copied field.
				if (_canPasteBetweenBands || message.BandViewModel.VisibleFields.Contains(_copiedField))
				{
					// The item data is cloned and moved to the paste location while the stored
					// view model stays, so each repeated paste adds another field.
					var newField = (FreeFormItemData)(_copiedField.ItemData.Clone());
					newField.Location = message.Location;
					message.BandViewModel.Add(newField, false);
				}
			}
			else if (message.IsFormat && _copiedTextFormat != null)
			{
				message.FieldViewModel.TextFormat = _copiedTextFormat;
			}
		}
	}
}
