/*
 * Wraps the application's recurring user interactions in static helpers: message boxes for storage
 * creation, save failures and generic errors, warnings and prompts, plus modal editors for
 * variables, resource sets, effects and format templates. Most editor helpers share one pattern:
 * build the dialog, load the entity into it, show it modally, and copy the result back only when
 * the user accepts with OK, returning null or false otherwise. The download helper pulls a dynamic
 * URL through a progress dialog and hands back a private temporary copy of the file. The
 * Show*Message helpers can be called from worker threads, because they re-post themselves to the
 * owner's UI thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.Channels;
using ContentManager.UI.Forms.Variables;
using ContentManager.UI.LiveData;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Triggers;
using ContentManager.UI.Templates;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Effects;
using ContentManager.UI.ViewModels.Fonts;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Dialogs;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;
using static Logging;
using Signage;
using DialogFactory = ContentManager.UI.Wpf.DialogFactory;
using FileDialog = System.Windows.Forms.FileDialog;

namespace ContentManager.UI {
	/// <summary>
	/// Common sequences and reactions for which we show MessageBoxes and Dialogs.
	/// </summary>
	public static class DialogHelper {
		/// <summary>
		/// Control characters a KeyPress event receives for Ctrl+C, Backspace, Ctrl+V and Ctrl+X,
		/// which IntegerOnlyTextBoxKeyPress lets through alongside digits.
		/// </summary>
		static readonly char[] IntegerOnlyTextBoxAllowedChars =
			{/*ETX*/'\u0003', /*BACK SPACE*/'\u0008', /*SYNC*/'\u0016', /*CANCEL*/'\u0018',};

		/// <summary>
		/// Builds one message from the outcome and storage type; on success only the short "Created
		/// storage structure at" line is shown, while failure adds a hint about which credentials
		/// need create permission.
		/// </summary>
		public static void ShowRepositoryCreationOutcome(bool success, ZALVATRO.CmCpWebShared.ConnectionInfo ci) {
			String databaseType;
			String credentialsDetail;
			// Database, Hosted and every other storage type each pick their own wording for the
			// permission hint; any unlisted type falls to the folder and Windows-credentials text.
			if (ci.StorageType == ZALVATRO.CmCpWebShared.StorageType.Database) {
				databaseType = "tables in this database.\nWhen connecting via the internet, define the connection with a large timeout value";
				credentialsDetail = "the specified database";
			} else if (ci.StorageType == ZALVATRO.CmCpWebShared.StorageType.Hosted) {
				databaseType = "a hosted database";
				credentialsDetail = "your hosted";
			} else {
				databaseType = "files in this folder";
				credentialsDetail = "your current Windows";
			}
			MessageBox.Show(
					(success ? "Created" : "Failed to create") + " storage structure at " + ci +
					(success ? String.Empty : ".\nMake sure " + credentialsDetail + " credentials include permission to create " + databaseType + ".\n" + "\n" + "If this problem continues, contact your system administrator."),
					"Storage Creation " + (success ? "Succeeded" : "Failed"),
					MessageBoxButtons.OK,
					success ? MessageBoxIcon.Information : MessageBoxIcon.Error
				);
		}


		public static void ShowSaveFailed() {
			MessageBox.Show("An unexpected problem occurred while attempting to save." + System.Environment.NewLine + "See the log file for details.",
			                "Save Failed",
			                MessageBoxButtons.OK,
			                MessageBoxIcon.Error);
		}

		/// <summary>
		/// Returns true only when the user answers Yes and the provider creates the repository; a
		/// No answer returns false without any further message, and only failure is reported here.
		/// </summary>
		public static Boolean HandleMissingRepository(ZALVATRO.CmCpWebShared.ConnectionInfo ci, IDataProviderHelper provider) {
			Boolean rtn = false;
			if (DialogResult.Yes == MessageBox.Show("The selected connection needs a storage structure." + System.Environment.NewLine + "Create it now?", "Storage Missing", MessageBoxButtons.YesNo)) {
				rtn = provider.CreateRepository(ci);
				if (!rtn) {
					ShowRepositoryCreationOutcome(false, ci);
				}
			}
			return rtn;
		}

		/// <param name="globalSettings">Used to lookup "parent" container entity (e.g. calling logic passes-in associated Format)</param>
		/// <param name="variables">may be null</param>
		/// <param name="entityName">the entity's name, or the ResourceName for a ResourceFile</param>
		/// <param name="context">may be null</param>
		/// <returns>When user clicks okay, returns variables, even if they did not make any changes, Null when cancelled</returns>
		public static IDictionary<String, String> ShowVariablesDialog<T>(T entity, String entityName, IPlayerContext context, DatabaseSettings globalSettings, IDictionary<String, String> variables, IWin32Window owner)
				where T : ILevel {
			// build implicit variables (e.g. parent region of the passed format)
			var implicitVariables = new Dictionary<String, Tuple<ILevel, string>>(Event.Comparer);
			(entity.Parent as Location)?.CollectAllVariables(implicitVariables, globalSettings);
			// Implicit variables come only from a parent that is a Location; for any other parent
			// the dictionary stays empty and the dialog shows just the explicit variables.
			IDictionary<string, string> returnedVariables = ShowVariablesDialog(entity, entityName, context, variables, implicitVariables, owner);
			return returnedVariables;
		}

		/// <param name="variables">may be null</param>
		/// <param name="entityName">may be null, T.Name for T's that have them</param>
		/// <returns>When user clicks okay, returns variables, even if they did not make any changes, Null when cancelled</returns>
		public static IDictionary<String, String> ShowVariablesDialog<T>(T entity, String entityName, IPlayerContext context, IDictionary<String, String> variables, IDictionary<String, Tuple<ILevel, String>> implicitVariables, IWin32Window owner)
				where T : ILevel {
			IDictionary<string, string> rtn = null;
			// The dialog gets fresh UserSettings and the hosted main-form controller; the using
			// declaration disposes it when the method returns, after Variables has been read.
			using var dialog = new VariablesDialog(new UISettings(context, new UserSettings(), MainFormControllerHost.HostedController, new ListBehaviorControlFactory()), new DialogFactory()) {
					Text = "Variables for '" + entityName + "'",
					Level = entity,
					ImplicitVariables = implicitVariables,
					Variables = variables
			};
			dialog.ShowDialog(owner);
			if (System.Windows.Forms.DialogResult.OK == dialog.DialogResult) {
				rtn = dialog.Variables;
			}
			return rtn;
		}

		/// <param name="globalSettings">Global DB Settings - used to lookup "parent" container entity (e.g. calling logic passes-in associated Format)</param>
		/// <param name="resources">may be null</param>
		/// <returns>When user clicks okay, returns Resource Datasources, even if they did not make any changes, Null when cancelled</returns>
		public static IEnumerable<ResourceDataSource> ShowChannelResourcesListDialog<T>(T entity, String entityName, DatabaseSettings globalSettings, IPlayerContext context, IEnumerable<ResourceDataSource> resources, IWin32Window owner)
				where T : ILevel {
			IEnumerable<ResourceDataSource> rtn = null;
			using var dialog = new ChannelResourcesListDialog {
					Text = "Resource Sets for '" + entityName + "'", Context = context
			};

			// A Company collects resource sets starting from itself, while other entities start
			// from a Location parent; when neither applies, AncestorResources is never set and
			// only the entity's own resources are shown.
			if (entity is Company company) {
				var list = new List<Tuple<ILevel, IList<ResourceDataSource>>>();
				company.CollectAllResourceDataSources(list, globalSettings);
				dialog.AncestorResources = list;
			} else if (entity.Parent is Location) {
				var list = new List<Tuple<ILevel, IList<ResourceDataSource>>>();
				((Location) entity.Parent).CollectAllResourceDataSources(list, globalSettings);
				dialog.AncestorResources = list;
			}

			dialog.Resources = resources;

			if (DialogResult.OK == dialog.ShowDialog(owner)) {
				rtn = dialog.Resources;
			}
			return rtn;
		}

		/// <param name="name">Effect name key (e.g. referenced by Schedule.Channel.EffectName).</param>
		/// <param name="attributes">may be null; Effect attributes(e.g. referenced by Schedule.Channel.EffectAttributes)</param>
		/// <param name="resultName">out "name"</param>
		/// <param name="resultAttributes">out "attributes"</param>
		public static Boolean ShowEffectDialog(String name, IDictionary<String, String> attributes, Control owner,
				out String resultName, out IDictionary<String, String> resultAttributes) {
			var rtn = false;
			resultName = null;
			resultAttributes = null;


			// The effect editor is a WPF dialog driven by the font chooser's effect view model;
			// with a null name nothing is preselected and the passed attributes are ignored.
			var fontChooser = new FontChooserViewModel();
			var viewModel = fontChooser.EffectViewModel;
			var dialog = Wpf.Dialogs.FontDialog.CreateEffectDialog(fontChooser);
			if (name != null) {
				viewModel.SetSelectedEffectData(name, attributes);
			}
			// Only an explicit true result counts as acceptance; otherwise both out values stay
			// null and the method returns false.
			if (true == dialog.ShowFromWinForms(owner)) {
				viewModel.GetSelectedEffectData(out resultName, out resultAttributes);
				rtn = true;
			}
			return rtn;
		}

		/// <summary>
		/// Lists at most 15 names, each on a new line so the text starts with a line break; for
		/// example 20 levels give 15 names then "5 more", exactly 15 give no tail, and an empty
		/// list gives an empty string.
		/// </summary>
		public static String LevelListMessage(IEnumerable<ILevel> list) {
			var sb = new System.Text.StringBuilder();
			var nLimit = 14;
			var index = 0;
			var cnt = list.Count();

			foreach (var entity in list) {
				sb.AppendLine();
				sb.Append(entity.Name);
				index++;
				// The test is "greater than" 14, so it fires right after the fifteenth name;
				// remainder counts the names not shown.
				if (index > nLimit) {
					var remainder = cnt - index;
					if (remainder > 0) {
						sb.AppendLine();
						sb.Append(remainder);
						sb.Append(" more");
					}
					break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// For a minimized or maximized form RestoreBounds holds the normal-state rectangle, so the
		/// returned value is always the size and position the form would have when restored.
		/// </summary>
		public static Rectangle NormalWindowStateBounds(Form f) {
			return FormWindowState.Normal != f.WindowState ? f.RestoreBounds : f.Bounds;
		}

		/// <summary>
		/// Allows only digits 0-9, Ctrl+C/V/X and Backspace.
		/// </summary>
		public static void IntegerOnlyTextBoxKeyPress(object sender, KeyPressEventArgs e) {
			// Setting Handled swallows the character, so the text box never receives it.
			if (!char.IsDigit(e.KeyChar) && !IntegerOnlyTextBoxAllowedChars.Contains(e.KeyChar)) {
				e.Handled = true;
			}
		}


		/// <summary>
		/// Returns null when the URL is empty, the user cancels, the download fails or yields no
		/// stream; otherwise returns the path of a new file in the temp folder.
		/// </summary>
		public static async System.Threading.Tasks.Task<String> DownloadFileAndSaveAsync(DynamicUrl url, IPlayerContext context, Form parentForm, String progressMessage, String progressWindowTitle) {
			String rtn = null;
			if (DynamicUrl.IsNullOrEmpty(url))
				return rtn;
			DynamicUrlDownloadResult result = null;
			using (var downloader = new DynamicUrlDownloader(url, context, Signage.Settings.DownloadService)) {
				// The intention here is to download to a memory
				// stream, save as file and return the file path.			
				try {
					// The download runs behind a progress dialog owned by parentForm; cancelling
					// surfaces as OperationCanceledException, which is caught below and ends
					// silently with null.
					result = await Forms.DialogHelper.DownloadUsingSimpleTaskDialog(progressMessage, progressWindowTitle, downloader, parentForm);

					if (null != result?.Stream) {
						// Create new file that can be returned (e.g. for Menu Background).
						var filename = Guid.NewGuid().ToString();
						// The extension of the downloaded file's local name is kept so consumers
						// can tell the file type, e.g. a local name ending in ".png" gives "<new
						// guid>.png"; without an extension the bare GUID is used.
						var ext = Path.GetExtension(result.LocalFileName());
						if (!System.String.IsNullOrWhiteSpace(ext)) {
							filename += ext;
						}
						var newFilepath = Path.Combine(Path.GetTempPath(), filename);
						// The copy happens inside the using block, while the downloader is still
						// alive, and gives the caller a file of its own under a unique name.
						File.Copy(result.TempPath, newFilepath);
						rtn = newFilepath;
					}
				} catch (OperationCanceledException) {
				} catch (Exception e) {
					// Any other failure is logged with its exception and shown to the user, and
					// the method still returns null.
					Logger.Error("Unexpected exception while downloading file.", e);
					MessageBox.Show(parentForm, "Unexpected error while downloading file:\n" + e.Message, "Error Downloading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			return rtn;
		}

		public static Boolean EditFormatTemplateProperties(FormatTemplate ft, IDataProviderHelper dataHelper, IPlayerContext context) {
			var rtn = false;
			using (var dialog = new FormatTemplatePropertiesDialog(dataHelper, context)) {
				// Write runs only after OK, so the template receives the dialog's values only when
				// the user accepts.
				dialog.Read(ft,ft);
				dialog.ShowDialog();
				if (DialogResult.OK == dialog.DialogResult) {
					dialog.Write(ft);
					rtn = true;
				}
			}

			return rtn;
		}

		public static Boolean EditFormatTemplateRegionProperties(FormatTemplateRegion ftr, IDataProviderHelper dataHelper, IPlayerContext context, ScheduledFormatTemplateRegion scheduledRegion) {
			var rtn = false;
			using (var dialog = new FormatTemplateRegionPropertiesDialog(context, dataHelper)) {
				// The scheduled region is optional; when given, it is loaded before Read and its
				// click behaviors are replaced from the dialog on OK.
				if (scheduledRegion != null) {
					dialog.ScheduledRegion = scheduledRegion;
				}
				dialog.Read(ftr);
				dialog.ShowDialog();
				if (DialogResult.OK == dialog.DialogResult) {
					dialog.Write(ftr, dataHelper);
					if (scheduledRegion != null) {
						scheduledRegion.ClickBehaviors = dialog.InteractiveBehaviors;
					}
					rtn = true;
				}
			}

			return rtn;
		}

		public static Boolean EditFormatTemplate(FormatTemplate template, IDataProviderServiceContainer container, IPlayerContext context, Boolean showProperties, OperationChecker opChecker) {
			var rtn = false;
			using (var dialog = new FormatTemplateEditorDialog(container, context, opChecker)) {
				dialog.Read(template);
				// Set after Read and before ShowDialog so the dialog can act on it as it opens.
				dialog.ShowPropertiesOnStartup = showProperties;
				if (DialogResult.OK == dialog.ShowDialog()) {
					dialog.Write(template);
					rtn = true;
				}
			}

			return rtn;
		}

		public static Boolean SaveFile(String filter, String defaultExt, String title, String filename, IWin32Window owner, out String saveFilepath) {
			saveFilepath = null;
			var rtn = false;
			using (var dialog = new System.Windows.Forms.SaveFileDialog()) {
				// Null arguments leave the SaveFileDialog defaults untouched; saveFilepath is set
				// only when the user confirms with OK.
				if (defaultExt != null) {
					dialog.DefaultExt = defaultExt;
				}
				if (title != null) {
					dialog.Title = title;
				}
				if (filename != null) {
					dialog.FileName = filename;
				}
				dialog.Filter = filter;
				if (DialogResult.OK == dialog.ShowDialog(owner)) {
					saveFilepath = dialog.FileName;
					rtn = true;
				}
			}

			return rtn;
		}

		/// <summary>
		/// A null format is never fetchable, and a format that does not require a URL always is,
		/// whatever url holds.
		/// </summary>
		public static Boolean HaveEnoughInfoToFetchData(DataFormat dataFormat, DynamicUrl url, IPlayerContext context) {
			Boolean rtn;
			if (null == dataFormat) {
				rtn = false;
			} else if (dataFormat.RequiresUrl) {
				// File URLs count as fetchable without building a URI. Other methods need a
				// URI that can be resolved in the given context.
				rtn = null != url &&
						(ZalvaTro.Download.DynamicUrlUtil.IsFile(url, context) || null != ZalvaTro.Download.DynamicUrlUtil.UriOrNull(url, context));
			} else {
				rtn = true;
			}
			return rtn;
		}

		public static void ShowErrorMessage(String message, string caption, Control owner) {
			// Called off the UI thread, the method re-posts itself to the owner's thread and
			// returns at once without waiting; the re-entered call then finds InvokeRequired false
			// and shows the box.
			if (owner.InvokeRequired) {
				owner.BeginInvoke(new Action<string, string, Control>(ShowErrorMessage), message, caption, owner);
				return;
			}
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowWarningMessage(String message, string caption, Control owner) {
			// Same thread hand-off as ShowErrorMessage, with a warning icon.
			if (owner.InvokeRequired) {
				owner.BeginInvoke(new Action<string, string, Control>(ShowWarningMessage), message, caption, owner);
				return;
			}
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void ShowInformationMessage(String message, string caption, Control owner) {
			// Same thread hand-off as ShowErrorMessage, with an information icon.
			if (owner.InvokeRequired) {
				owner.BeginInvoke(new Action<string, string, Control>(ShowInformationMessage), message, caption, owner);
				return;
			}
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Unlike the message helpers, this one blocks and must run on the UI thread; any answer
		/// other than Yes returns false.
		/// </summary>
		public static bool ShowPromptMessage(String message, string caption, IWin32Window owner) {
			return MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo) == DialogResult.Yes;
		}
		
		/// <summary>
		/// Cancel, including closing the box with its close button, returns null; Yes returns true
		/// and No returns false.
		/// </summary>
		public static bool? ShowCancelablePromptMessage(String message, string caption, IWin32Window owner) {
			var result = MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNoCancel);
			if (result == DialogResult.Cancel) return null;
			return result == DialogResult.Yes;
		}
	}
}
