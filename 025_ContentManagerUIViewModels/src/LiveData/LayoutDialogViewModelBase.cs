/*
 * Base for layout dialogs that edit a layout and fetch sample data so editors can offer its field
 * names. RetrieveData starts a live data retriever once. Each of its three outcomes (data, no
 * data, fatal error) ends in HandleDataRetrieved, which stores the field names, clears the status
 * entry, broadcasts a DataUpdatedMessage and detaches and disposes the retriever. Undo recording
 * stays suspended from construction until Init, and IsDirty is simply whether anything can be
 * undone. Child editors can query the names and allowed change types by sending a
 * DataRequestedMessage, which this class fills in.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.LiveData.Fields;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.Download;
using ZalvaTro.Download.LiveData;
using ZalvaTro.UtilWpf.ViewModels;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData
{
	public abstract class LayoutDialogViewModelBase<TLayout> :
		ViewModelUndoBase,
		ILayoutDialogViewModel
		where TLayout : BaseLevel
	{
		private IEnumerable<string> _availableFieldNames = Enumerable.Empty<string>();

		protected LayoutDialogViewModelBase(LayoutSettings settings) :
			base(settings?.UndoManager)
		{
			this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			// Setup steps such as assigning Layout before Init are not recorded, so the dialog
			// does not start out dirty.
			this.Settings.UndoManager.Suspend();

			this.StatusViewModel = new StatusViewerViewModel(settings);

			this.AcceptCommand = new RelayCommand(Accept);
			this.CancelCommand = new RelayCommand(Cancel);
			this.Messenger.Register<LayoutDialogViewModelBase<TLayout>, DataRequestedMessage, Guid>(this, settings.MessengerId, (r, m) => r.HandleDataRequestedMessage(m));
		}

		public LayoutSettings Settings { get; }

		public StatusViewerViewModel StatusViewModel { get; }

		public bool IsDirty => this.Settings.UndoManager.CanUndo;
		public virtual bool IsEditingText { get; set; }

		public IRelayCommand AcceptCommand { get; }
		public IRelayCommand CancelCommand { get; }

		[MediatorIgnoreProperty]
		[UndoIgnoreProperty]
		public IEnumerable<string> AvailableFieldNames
		{
			get => _availableFieldNames;
			private set { this.Set(ref _availableFieldNames, value); }
		}

		/// <summary>
		/// Builtin, Pagination and QuickIndex by default; subclasses can override the set handed
		/// out in data requests.
		/// </summary>
		protected virtual IEnumerable<FieldItemType> AllowedChangeTypes => new[]
			{
				FieldItemType.Builtin,
				FieldItemType.Pagination,
				FieldItemType.QuickIndex,
			};

		public abstract TLayout Layout { get; set; }

		public override void Cleanup()
		{
			this.Messenger.UnregisterAll(this);
			this.StatusViewModel.Cleanup();
			base.Cleanup();
		}

		public override void Init()
		{
			if (this.Settings.Synchronizer == null)
				throw new InvalidOperationException($"{nameof(Settings)}.{nameof(Settings.Synchronizer)} is null.");
			// Init throws without a synchronizer because the error path posts its notification
			// through it.
			this.Settings.UndoManager.Resume();
		}

		private void Accept()
		{
			this.Messenger.Send(new CloseDialogMessage(true), this.MessengerId);
		}

		private void Cancel()
		{
			this.Messenger.Send(new CloseDialogMessage(false), this.MessengerId);
		}

		public virtual void SetPreviewEnabled(bool enabled)
		{ }

		public virtual void SetPreviewLayout()
		{ }

		public virtual void RetrieveData(DynamicUrl url, DataFormat format, IEnumerable<JoinedDataSet> joinedDataSets)
		{
			if (url == null) return;
			var resolvedUrl = DynamicUrlUtil.GetResolved(url, this.Settings.Context);
			// Caching is turned off on the resolved copy so each retrieval reads current data.
			resolvedUrl.CacheData = false;
			var eventList = new EventListContent
			{
				DynamicUrl = resolvedUrl,
				DataFormat = format,
				UpdateInterval = TimeSpan.Zero,
				Joins = joinedDataSets,
			};
			// For content and resource URLs a query value is added so the source returns the data
			// unfiltered, matching IsFilteringEnabled being off on the retriever.
			if (resolvedUrl.IsContent || resolvedUrl.IsResource)
				resolvedUrl.Query.Add("_zalvatro_disablefiltering", new DynamicUrlLiteral(true.ToString()));

			var retriever = Signage.Settings.DownloadService.CreateLiveDataRetriever(eventList, this.Settings.Context, null);
			retriever.IsFilteringEnabled = false;
			retriever.DataUpdated += Retriever_DataUpdated;
			retriever.NoData += Retriever_NoData;
			retriever.FatalError += Retriever_FatalError;
			// The status entry is keyed by the retriever's id so HandleDataRetrieved can clear the
			// same entry.
			this.Messenger.Send(new StatusMessage(retriever.UniqueId, "Retrieving data fields..."), this.Settings.MessengerId);
			retriever.ExecuteAsync();
		}

		private void Retriever_DataUpdated(object sender, LiveDataEventArgs e)
		{
			HandleDataRetrieved(e.Data, false, sender);
		}

		private void Retriever_NoData(object sender, EventArgs e)
		{
			HandleDataRetrieved(Enumerable.Empty<Event>(), false, sender);
		}

		private void Retriever_FatalError(object sender, Util.RuntimeErrorEventArgs e)
		{
			Logging.Logger.Info("Error retrieving data: " + e.RuntimeError.Message);
			// The notification is posted through the synchronizer rather than sent directly from
			// the retriever's event.
			this.Settings.Synchronizer.BeginInvoke(new Action(() =>
			{
				this.Messenger.Send(new NotificationMessage<bool>(true, "An error occurred retrieving the data."), this.Settings.MessengerId);
			}), null);
			// An error still completes the normal path with empty data and the error flag set, so
			// listeners always get a DataUpdatedMessage.
			HandleDataRetrieved(Enumerable.Empty<Event>(), true, sender);
		}

		internal void HandleDataRetrieved(IEnumerable<Event> data, bool isError, object retriever)
		{
			// Names are computed from whatever data arrived; empty data gives the names of an
			// empty set.
			this.AvailableFieldNames = Event.UniquePublicFieldNames(data);

			if (retriever is LiveDataRetriever reader)
				this.Messenger.Send(new StatusMessage(reader.UniqueId), this.Settings.MessengerId);
			this.Messenger.Send(new DataUpdatedMessage(data, isError), this.Settings.MessengerId);
			Dispose(retriever);
		}

		private void HandleDataRequestedMessage(DataRequestedMessage message)
		{
			// The request message is filled in place, so the sender reads the answer from its own
			// message after sending.
			message.PublicFieldNames = this.AvailableFieldNames;
			message.AllowedTypes = this.AllowedChangeTypes;
		}

		private void Dispose(object potential)
		{
			// A retriever has this object's three handlers removed before it is disposed; any
			// other disposable is just disposed and anything else is ignored.
			if (potential is LiveDataRetriever retriever)
			{
				retriever.DataUpdated -= Retriever_DataUpdated;
				retriever.NoData -= Retriever_NoData;
				retriever.FatalError -= Retriever_FatalError;
				retriever.Dispose();
			}
			else if (potential is IDisposable disposable)
				disposable.Dispose();
		}
	}
}
