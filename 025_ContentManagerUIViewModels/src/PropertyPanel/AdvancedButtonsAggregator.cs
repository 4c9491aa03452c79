using System;

namespace ContentManager.UI.ViewModels.PropertyPanel
{
	/// <summary>
	/// Advanced (image mapping and data source binding)
	/// </summary>
	public class AdvancedButtonsAggregator : BaseAggregator
	{
		/// <summary>
		/// determine enable status of open element's  data,overflow, and behavior buttons
		/// </summary>
		public bool IsConnected { get; private set; }
		public bool EnableHighlight { get; private set; }
        public bool EnablePagination { get; private set; }
        public bool EnableDataType { get; private set; }
        public bool EnableInteractivity { get; private set; }
        public AdvancedButtonsAggregator(bool isConnected, bool enableHighlight = false,
            bool enablePagination = false, bool enableDataType = false, bool enableInteractivity = false)
		{
			IsConnected = isConnected;
			EnableHighlight = enableHighlight;
            EnablePagination = enablePagination;
            EnableDataType = enableDataType;
            EnableInteractivity = enableInteractivity;
        }
		/// <summary>
		/// Copies the new state and takes over its DialogRequested subscribers, then tells the view
		/// to refresh.
		/// </summary>
		public override void Update(IPropertyAggregator newValue)
		{
			var advancedAggregator = newValue as AdvancedButtonsAggregator;
			if (advancedAggregator != null)
			{
				IsConnected = advancedAggregator.IsConnected;
				EnableHighlight= advancedAggregator.EnableHighlight;
                EnablePagination = advancedAggregator.EnablePagination;
                EnableDataType = advancedAggregator.EnableDataType;
                EnableInteractivity = advancedAggregator.EnableInteractivity;
                DialogRequested = advancedAggregator.DialogRequested;
				ChangeView = true;
			}
		}
		public override void PartChanged()
		{
		}
		/// <summary>
		/// Combining with a second selection turns every option off, so the advanced buttons only
		/// work on a single element.
		/// </summary>
		public override void Aggregate(IPropertyAggregator combineObject)
		{
			if (combineObject is AdvancedButtonsAggregator)
			{
				IsConnected= false;
				EnableHighlight = false;
                EnablePagination = false;
                EnableDataType = false;
                EnableInteractivity = false;
                // Clearing the handlers means OpenDialog raises nothing while several elements are
                // selected.
                DialogRequested = null;
				ChangeView = true;
			}
		}
		/// <summary>
		/// raised with the name of the dialog to open when a request occurs
		/// </summary>
		public event EventHandler<Util.FieldEventArgs<string>> DialogRequested;
		/// <summary>
		/// call this internally to send a request for a dialog
		/// </summary>
		/// <param name="e"></param>
		private void OnDialogRequested(Util.FieldEventArgs<string> e)
		{
			var handler = this.DialogRequested;
			if (handler != null)
				handler(this, e);
		}
		public void OpenDialog(string dialogName)
		{
			OnDialogRequested(Util.FieldEventArgs.Create(dialogName));
		}
	}
}
