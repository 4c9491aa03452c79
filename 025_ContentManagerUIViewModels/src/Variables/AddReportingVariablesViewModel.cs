/*
 * Builds a selectable list of variable report items in the background and combines the user's
 * picks with typed-in names. FetchResourcesAndVariables starts FetchVariables on a task. That
 * method asks ResourcesAndVariablesHelper for definitions through the injected lookup helper,
 * drops repeated names, and posts each new item onto the UI thread into ReportItems.
 * SelectedVariables is then read to get the chosen names.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.ContentManagerShared.Conditions;
using ZalvaTro.Deploy;

namespace ContentManager.UI.ViewModels.Variables
{
	public class AddReportingVariablesViewModel : MvvmViewModelBase
	{
		private readonly IDataLookupHelper _dataHelper;

		public AddReportingVariablesViewModel(IDataLookupHelper dataHelper)
		{
			_dataHelper = dataHelper ?? throw new System.ArgumentNullException(nameof(dataHelper));
		}

		public ObservableCollection<VariablesReportItem> ReportItems { get; } = new();


		/// <summary>
		/// Returns without waiting, and items arrive in ReportItems later. Errors are logged inside
		/// FetchVariables rather than surfacing through the task.
		/// </summary>
		public void FetchResourcesAndVariables()
		{
			Task.Factory.StartNew
			(
				() =>
				{
					FetchVariables();
				}
			);
		}

		public string CustomVariables { get; set; }

		public string StatusText
		{
			get { return _statusText; }
			set { SetProperty(ref _statusText, value, "StatusText"); }
		}
		private string _statusText;

		/// <summary>
		/// Rebuilt on each read. It holds the names of checked report items in list order, then
		/// each comma-separated entry of CustomVariables, trimmed: "Alpha, Beta" adds "Alpha" and
		/// "Beta". Nothing is de-duplicated.
		/// </summary>
		public IEnumerable<string> SelectedVariables
		{
			get
			{
				var variables = new List<string>();
				variables.AddRange(this.ReportItems.Where(x => x.IsSelected).Select(y => y.Name));

				if (!string.IsNullOrWhiteSpace(CustomVariables))
				{
					string[] customVariables = CustomVariables.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (string variable in customVariables)
					{
						variables.Add(variable.Trim());
					}
				}

				return variables;
			}
		}

		private void FetchVariables()
		{
			try
			{
				this.StatusText = "Fetching variables and resources.";


				// Without settings nothing is fetched, and the list stays empty.
				if (_dataHelper.Settings is not null)
				{
					var variableDefinitions = ResourcesAndVariablesHelper.FetchResourcesAndVariablesForDatabaseSettings(
						_dataHelper, Signage.Settings.DownloadService);

					// Only the first definition with a given name becomes an item, and the name
					// comparison is case-sensitive.
					var namesAdded = new HashSet<string>();

					foreach (var definition in variableDefinitions)
					{
						if (!namesAdded.Contains(definition.Name))
						{
							namesAdded.Add(definition.Name);
							// ReportItems is bound to the UI, so it is changed on the dispatcher.
							// From a worker thread this queues the add, so items may appear after
							// StatusText is cleared.
							DispatcherHelper.CheckBeginInvokeOnUI(() =>
							{
								this.ReportItems.Add(new VariablesReportItem(definition));
							});
						}
					}
				}

				this.StatusText = null;
			}
			catch (System.Exception ex)
			{
				Logging.Logger.Error("Unexpected error fetching variables for variables report.", ex);
			}
		}

	}
}
