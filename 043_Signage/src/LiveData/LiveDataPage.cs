/*
 * Abstract page that keeps an ordered list of bands and turns each band view model's label-text
 * changes into one page-level LabelTextChanged event. Adding, inserting or removing a band
 * subscribes or unsubscribes its handler and then calls a virtual hook for subclasses. Between
 * BeginUpdate and the matching EndUpdate, changes are queued and then raised together in one event
 * when the outermost EndUpdate runs. IsActive raises PropertyChanged only when its value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Signage.LiveData {
	public abstract class LiveDataPage : IBandContainer, IElement, INotifyPropertyChanged {
		public const string IsActivePropertyName = "IsActive";

		private bool _isActive = true;
		private readonly List<IBand> _allBands = new List<IBand>();
		/// <summary>
		/// Band/label pairs queued during an update, in arrival order; repeated changes to the same
		/// label are kept as separate entries.
		/// </summary>
		private readonly List<Tuple<IBand, LabelViewModel>> _bandsAndLabelsChangedDuringUpdate = new List<Tuple<IBand, LabelViewModel>>();
		/// <summary>
		/// Nesting depth of BeginUpdate calls; label changes are queued while this is above zero.
		/// </summary>
		private int _updateLevel;

		public abstract double ActualWidth { get; }
		public abstract double ActualHeight { get; }

		public abstract double Width { get; set; }
		public abstract double Height { get; set; }
		public abstract double MinWidth { get; set; }
		public abstract double MinHeight { get; set; }
		public abstract void ClearHeight();
		public abstract void ClearWidth();

		public bool IsActive {
			get {
				return _isActive;
			}
			set {
				if(_isActive != value) {
					_isActive = value;
					RaisePropertyChanged(IsActivePropertyName);
				}
			}
		}

		public IEnumerable<IBand> AllBands {
			get {
				return _allBands;
			}
		}

		public int BandCount {
			get {
				return _allBands.Count;
			}
		}

		public int IndexOfBand(IBand band) {
			return _allBands.IndexOf(band);
		}

		public IBand BandAt(int index) {
			return _allBands[index];
		}

		public IEnumerable<IBand> ItemBands {
			get {
				// The filter runs lazily, so the result reflects the list at the time it is
				// enumerated.
				return AllBands.Where(x => x.ViewModel.BandType == BandType.Item);
			}
		}

		public void AddBand(IBand band) {
			_allBands.Add(band);
			HookBand(band);
			HandleBandAdded(band);
		}

		public void InsertBand(int index, IBand band) {
			_allBands.Insert(index, band);
			HookBand(band);
			HandleBandAdded(band);
		}

		public void RemoveBand(IBand band) {
			_allBands.Remove(band);
			UnhookBand(band);
			HandleBandRemoved(band);
		}

		protected virtual void HandleBandAdded(IBand band) {
		}

		protected virtual void HandleBandRemoved(IBand band) {
		}

		private void HookBand(IBand band) {
			band.ViewModel.LabelTextChanged += BandViewModel_LabelTextChanged;
		}

		private void UnhookBand(IBand band) {
			band.ViewModel.LabelTextChanged -= BandViewModel_LabelTextChanged;
		}

		public void BeginUpdate() {
			_updateLevel++;
		}

		public void EndUpdate() {
			// An EndUpdate without a matching BeginUpdate is ignored, so the level never goes
			// negative.
			if(_updateLevel == 0) {
				return;
			}
			_updateLevel--;
			if(_updateLevel == 0 && _bandsAndLabelsChangedDuringUpdate.Any()) {
				// Example: Begin, Begin, two changes, End leaves the level at 1 and raises
				// nothing; the next End raises one event carrying both pairs from this copy.
				var temp = _bandsAndLabelsChangedDuringUpdate.ToList();
				_bandsAndLabelsChangedDuringUpdate.Clear();
				OnLabelTextChanged(new PageLabelEventArgs(this, temp));
			}
		}

		private void BandViewModel_LabelTextChanged(object sender, LabelViewModelEventArgs e) {
			// Bands are matched by view-model reference; a change from an unlisted view model is
			// logged and dropped.
			var band = _allBands.FirstOrDefault(b => b.ViewModel == e.BandViewModel);
			if(band == null) {
				Logging.Logger.ErrorFormat("BandViewModel_LabelTextChanged: no band found for band view model {0}.", e.BandViewModel);
				return;
			}
			var item = Tuple.Create(band, e.LabelViewModel);
			if(_updateLevel > 0) {
				_bandsAndLabelsChangedDuringUpdate.Add(item);
			}
			else {
				OnLabelTextChanged(new PageLabelEventArgs(this, Enumerable.Repeat(item, 1)));
			}
		}

		public event EventHandler<PageLabelEventArgs> LabelTextChanged;
		protected virtual void OnLabelTextChanged(PageLabelEventArgs e) {
			// The delegate is copied so the null check and the call see the same subscribers.
			var temp = LabelTextChanged;
			if(temp != null) {
				temp(this, e);
			}
		}

		public void Clear() {
			// Bands are removed last to first, each one unhooked and passed to HandleBandRemoved
			// before being disposed if it implements IDisposable.
			while(_allBands.Any()) {
				var band = _allBands.Last();
				RemoveBand(band);
				var disposable = band as IDisposable;
				if(disposable != null) {
					disposable.Dispose();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			var temp = PropertyChanged;
			if(temp != null) {
				temp(this, e);
			}
		}

		private void RaisePropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}
	}
}
