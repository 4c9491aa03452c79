/*
 * Keeps a CustomDescriptor, shown in a PropertyGrid or property panel, in step with a source
 * object that raises PropertyChanged. Descriptor value changes and requests, and source property
 * changes, are forwarded to virtual hooks that subclasses override. Two reference counters record
 * whether a descriptor change or a source change is currently being handled. This lets subclasses
 * and the refresh logic avoid echoing a change back to where it came from. Any source change also
 * marks the mediator dirty.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;


namespace ContentManager.UI
{
	abstract class CustomDescriptorMediator
	{
		/// <summary>
		/// Each counter is refed while a scope returned by the matching Begin method is undisposed.
		/// </summary>
		private readonly RefCounter _descriptorChangeRefCounter = new RefCounter();
		private readonly RefCounter _sourceChangeRefCounter = new RefCounter();

		protected readonly CustomDescriptor _descriptor;
		protected readonly INotifyPropertyChanged _source;
		protected readonly PropertyGrid _grid;
		protected readonly IPropertyPanel _propPanel;

		public CustomDescriptorMediator(CustomDescriptor descriptor, INotifyPropertyChanged source, PropertyGrid grid)
			: this(descriptor, source, grid, null)
		{
		}

		public CustomDescriptorMediator(CustomDescriptor descriptor, INotifyPropertyChanged source, IPropertyPanel propPanel)
			: this(descriptor, source, null, propPanel)
		{
		}

		public CustomDescriptorMediator(CustomDescriptor descriptor, INotifyPropertyChanged source, PropertyGrid grid, IPropertyPanel propPanel)
		{
			// At least one view is required; both may be given, and then both are refreshed and
			// selected together.
			if (grid is null && propPanel is null)
				throw new System.ArgumentNullException(nameof(grid));

			this._descriptor = descriptor ?? throw new System.ArgumentNullException(nameof(descriptor));
			this._source = source ?? throw new System.ArgumentNullException(nameof(source));
			this._grid = grid;
			this._propPanel = propPanel;

			this._descriptor.ValueChanged += Descriptor_ValueChanged;
			this._descriptor.ValueRequested += Descriptor_ValueRequested;

			this._source.PropertyChanged += Source_PropertyChanged;
		}

		protected bool IsHandlingChangeFromDescriptor { get => this._descriptorChangeRefCounter.IsRefed; }
		protected bool IsHandlingChangeFromSource { get => this._sourceChangeRefCounter.IsRefed; }
		public bool IsDirty { get; set; }

		/// <summary>
		/// A source change made while a descriptor edit is being handled, for example a hook
		/// writing the value into the source, skips the refresh because the grid started that
		/// change.
		/// </summary>
		protected void InvalidateGridIfNotHandlingChangeFromDescriptor()
		{
			if (!this.IsHandlingChangeFromDescriptor)
				this.InvalidateGrid();
		}

		protected void InvalidateGrid()
		{
			this._grid?.Refresh();
			this._propPanel?.Refresh();
		}

		private void Descriptor_ValueRequested(object sender, PropertyValueEventArgs e)
		{
			// The value is passed by ref so a hook can replace what the descriptor reports; the
			// default hook leaves it unchanged.
			object value = e.Value;
			this.HandleDescriptorValueRequested(e.PropertyName, ref value);
			e.Value = value;
		}

		protected virtual void HandleDescriptorValueRequested(string propertyName, ref object value)
		{
		}

		private void Descriptor_ValueChanged(object sender, PropertyValueEventArgs e)
		{
			// The using block closes the scope even if the hook throws.
			using (this.BeginHandlingFromDescriptor())
			{
				this.HandleDescriptorValueChanged(e.PropertyName, e.Value);
			}
		}
		protected System.IDisposable BeginHandlingFromDescriptor()
		{
			return this._descriptorChangeRefCounter.CreateScopedRef();
		}

		protected virtual void HandleDescriptorValueChanged(string propertyName, object value)
		{
		}

		private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Dirty is set for every property name, before the hook runs.
			this.IsDirty = true;

			using (this.BeginHandlingChangeFromSource())
			{
				this.HandleSourcePropertyChanged(e.PropertyName);
			}

			// Runs after the source scope has closed, so only the descriptor counter decides
			// whether to refresh.
			this.InvalidateGridIfNotHandlingChangeFromDescriptor();
		}
		protected System.IDisposable BeginHandlingChangeFromSource()
		{
			return this._sourceChangeRefCounter.CreateScopedRef();
		}

		protected virtual void HandleSourcePropertyChanged(string propertyName)
		{
		}

		public void SelectDescriptorIntoGrid()
		{
			if (this._grid != null)
				this._grid.SelectedObject = this._descriptor;
			if (this._propPanel != null)
				this._propPanel.SelectedObject = this._descriptor;
		}

		public void ClearGridSelectedObject()
		{
			if (this._grid != null)
				this._grid.SelectedObject = null;
			if (this._propPanel != null)
				this._propPanel.SelectedObject = null;
		}

		public CustomDescriptor GetDescriptor()
		{
			return this._descriptor;
		}

		/// <summary>
		/// Runs the setter, then notifies the panel's dependent view model of type T. This uses
		/// _propPanel directly, so it needs a mediator built with a panel; when no dependent is
		/// found, only the setter runs.
		/// </summary>
		protected void CheckDependency<T>(string propertyName, object value, System.Action setter) where T : class, ContentManager.UI.Shared.PropertyPanel.IPropertyDependentViewModel
		{
			setter.Invoke();
			this._propPanel.FindDependentViewModel<T>()?.UpdateFromDependent(propertyName, value);
		}
    }
}
