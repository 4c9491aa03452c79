using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ZALVATRO.Import;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download;
using ContentManager.Util;


namespace ZalvaTro.Deploy.Apps
{
	#region BaseAppExpander

	/// <summary>
	/// Base class for all IAppExpander implementations. Derived classes must implement Expand.
	/// Manages the temp directory, expanding the sign app and computing the parameter values
	/// as well as deployment metadata for the app.
	/// </summary>
	public abstract class BaseAppExpander : ZALVATRO.Import.Apps.IAppExpander, IDisposable
	{
		#region Fields & Properties

		/// <summary>
		/// Gets or sets the directory into which app files will be extracted as raw files rather than apps.
		/// In other words, the Content directory of apps is expanded into this directory along with the other
		/// files from the app directory (Configuration.xml, Deployment.xml). Not used in this base class.
		/// </summary>
		public string AppsPath { get; set; }

		/// <summary>
		/// IAppExpander.Expand implementation.
		/// </summary>
		/// <param name="scheduledApp">Specifies the sign app to expand.</param>
		/// <param name="machine">Specifies the machine to which to deploy the sign app.</param>
		/// <param name="templates">
		/// If successful, the app expansion and set or list of format templates required to deploy
		/// the specified sign app to the specified machine target.
		/// </param>
		/// <param name="contents">
		/// If successful, the app expansion and list of content references required to deploy the
		/// specified sign app to the specified machine target.
		/// </param>
		public abstract IEnumerable<ContentManager.DataModel.ScheduledFormatTemplate> Expand(
			ContentManager.DataModel.Apps.ScheduledSignApp scheduledApp,
			ContentManager.DataModel.Machine machine,
			ContentManager.DataModel.IDataLookupHelper dataHelper,
			out IEnumerable<ContentManager.DataModel.FormatTemplate> templates,
			out IEnumerable<ContentManager.DataModel.Content> contents);

		/// <summary>
		/// Computes the sign app parameter values and returns a dictionary of sign app variable names and values.
		/// Parameters that are of the LocalFile type will be written out to TempDirectory; thus, this method
		/// may also create temp files as well.
		/// </summary>
		private static Dictionary<string, string> ComputeParamValues(
			ContentManager.DataModel.Apps.ScheduledSignApp scheduledApp,
			ZalvaTro.Download.Context.IPlayerContext context,
			string tempDirectory)
		{
			// Keys are the manifest parameter names; with no meta parameters the result is empty,
			// not null.
			var resultDictionary = new Dictionary<string, string>();
			var liveDataContainer = new ZalvaTro.Download.LiveData.LiveDataContainer(context);

			if (scheduledApp.App.Manifest.MetaParameters != null)
			{
				// retrieve the per channel sign app level config param values
				IDictionary<string, string> customScheduledAppConfiguration = null;
				if (context.Channel != null && context.Channel.ScheduledAppConfigurations != null)
				{
					context.Channel.ScheduledAppConfigurations.TryGetValue(scheduledApp.UniqueId, out var channelConfiguration);
					customScheduledAppConfiguration = channelConfiguration?.Parameters;
				}

				var scheduledConfigurationParameters = scheduledApp.Configuration.Parameters; // specified defaults configured on the sign app <scheduledapp>
				var configurationParameters = scheduledApp.App.Configuration.Parameters; // fully or partial specified defaults configured on an <app>
				var evaluator = new ZalvaTro.Download.Markup.Evaluator();

				foreach (var signAppParameter in scheduledApp.App.Manifest.MetaParameters)
				{
					string paramValue;
					// Lookup order per parameter: channel override, then the scheduled app's
					// configuration, then the app's configuration, then the manifest default. The
					// first hit wins, so a channel value of empty string still overrides every
					// default.
					if (customScheduledAppConfiguration == null || !customScheduledAppConfiguration.TryGetValue(signAppParameter.Name, out paramValue))
					{
						if (!scheduledConfigurationParameters.TryGetValue(signAppParameter.Name, out paramValue) &&
						    !configurationParameters.TryGetValue(signAppParameter.Name, out paramValue))
						{
							paramValue = signAppParameter.DefaultValue;
						}
					}

					var parameterControlInfo = new ParameterControlInfo(signAppParameter);
					
					// File-type and long-text values are written out verbatim and also stored raw
					// in the result; markup in them is never evaluated here.
					if (parameterControlInfo.DataType == ParameterControlInfo.ParameterDataType.Table || parameterControlInfo.DataType == ParameterControlInfo.ParameterDataType.TextFormat)
					{
						// save long text and local file data to disk as separate files in the temp directory
						if (!string.IsNullOrEmpty(tempDirectory) && !string.IsNullOrEmpty(parameterControlInfo.OutputFileName))
						{
							// WriteAllText overwrites an existing file, so two parameters sharing
							// one OutputFileName leave only the last value on disk. A null value
							// writes an empty file.
							File.WriteAllText(Path.Combine(tempDirectory, parameterControlInfo.OutputFileName), paramValue);
						}
					}
					else
					{
						// resolve sign app parameter markup statements only
						if (parameterControlInfo.DataType == ParameterControlInfo.ParameterDataType.UrlDialog && !string.IsNullOrWhiteSpace(paramValue))
							paramValue = DynamicUrlUtil.GetResolvedContentUrlString(paramValue, context);
						// Content references are turned into URLs before markup evaluation; null
						// or empty values skip evaluation and pass through unchanged.
						paramValue = string.IsNullOrEmpty(paramValue) ? paramValue : evaluator.Value(paramValue, liveDataContainer);
					}

					// Indexer assignment, so a duplicate parameter name keeps the value of the
					// last occurrence instead of throwing.
					resultDictionary[signAppParameter.Name] = paramValue;
				}
			}

			return resultDictionary;
		}

		/// <summary>
		/// Gets or sets the path to a temp directory created during deployment for resources, such as
		/// multiline text data, that will need to be provided to the app via a file path.
		/// </summary>
		protected string TempDirectory { get; set; }

		#endregion

		#region Construction & Destruction

		/// <summary>
		/// Derived classes cannot access the default constructor. Ensures that BaseAppExpander cannot be created without a derived type.
		/// </summary>
		protected BaseAppExpander() { }

		/// <summary>
		/// Garbage collection support. Releases any considered worthy of garbage collection.
		/// </summary>
		~BaseAppExpander()
		{
			// Finalizer path: the temp directory is still deleted here because it is a disk
			// resource, not a managed object.
			Dispose(false);
		}

		/// <summary>
		/// IDisposable implementation.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after an explicit Dispose keeps the finalizer from running
			// Dispose a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of managed and unmanaged resources held by this instance.
		/// </summary>
		/// <param name="disposing">If true, dispose of managed resources; if false, dispose of unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// if we have a temp directory, clean it up.
			{
				string tempDirectory = this.TempDirectory;
				// The field is cleared before deleting so a repeated Dispose call finds nothing to
				// delete; if Delete throws, the directory is not retried.
				this.TempDirectory = null;
				if (!string.IsNullOrEmpty(tempDirectory))
				{
					try
					{
						Directory.Delete(tempDirectory, true);
					}
					catch (Exception) when (!disposing)
					{
						// Finalizer path: nothing may be thrown here; the directory is left behind.
					}
				}
			}
		}

		#endregion

		protected List<ContentManager.DataModel.ScheduledFormatTemplate> CreateScheduledTemplates(
			ContentManager.DataModel.Apps.ScheduledSignApp scheduledApp,
			ContentManager.DataModel.DeploymentData deploymentData,
			ContentManager.DataModel.Machine machine,
			ContentManager.DataModel.IDataLookupHelper dataHelper)
		{
			// Parameter values must be computed before templates are copied, and with the current
			// TempDirectory, since file-type parameters are written into it during this call.
			var paramValues = ComputeParamValues(scheduledApp, new Download.Context.BasicContext(machine, dataHelper), TempDirectory);
			AppDeploymentUtils.RemoveVariablesThatAreParameters(machine, scheduledApp.App.Manifest.MetaParameters);

			// Templates are copied so that setting variables, conditions and transitions below
			// does not change the deployment data's own templates.
			var scheduledFormatTemplates = deploymentData.FindMachine().Playlist.ScheduledFormatTemplates
				.Select(sft => ContentManager.DataModel.BaseLevel.CopyLevel(sft))
				.ToList();

			if (scheduledFormatTemplates.Any())
			{
				// compute the scheduled format template variables. 
				// This includes layoutspace variables since the ScheduledSignApp here
				// is actually intended for deployment, whereas typically these computations
				// are performed during template publishing for static templates.
				foreach (var sft in scheduledFormatTemplates)
				{
					// The parameter values are applied to every template; SetRange presumably
					// overwrites same-named template variables.
					sft.Variables.SetRange(paramValues);
					// Every template gets the same recurrence object as the sign app, not a copy.
					sft.Recurrences = scheduledApp.Recurrences; // schedule sign app level recurrences to *all* templates
					// And/or the sign app level condition with all templates
					if (scheduledApp.EffectiveCondition != null)
					{
						if (sft.EffectiveCondition == null)
						{
							sft.Condition = scheduledApp.EffectiveCondition;
						}
						else
						{
							// An existing template condition is kept and combined with the sign
							// app condition, so both must hold for the template to play.
							sft.Condition = new ContentManager.DataModel.BinaryOperation()
							{
								Operator = ContentManager.DataModel.BinaryOperator.And,
								Left = sft.EffectiveCondition,
								Right = scheduledApp.EffectiveCondition
							};
						}
					}
				}

				// move the sign app level interruptions to the first templates in the sign apps
				foreach (var intrData in scheduledApp.Interruptions)
				{
					// Interruptions and the in-transition attach to the first template only, the
					// out-transition to the last; with one template it carries all of them.
					scheduledFormatTemplates.First().AddInterruption(intrData);
				}

				// move the sign app level in-transition and out-transition to the
				// templates that were selected above
				if (scheduledApp.InTransition != null)
				{
					// Cloned so later edits to the template's transition do not reach the
					// scheduled app.
					scheduledFormatTemplates.First().InTransition = (ContentManager.DataModel.TransitionData)scheduledApp.InTransition.Clone();
				}

				// Also, the outtransition on the last template object that gets its values from the actual template definition
				if (scheduledApp.OutTransition != null)
				{
					scheduledFormatTemplates.Last().OutTransition = (ContentManager.DataModel.TransitionData)scheduledApp.OutTransition.Clone();
				}
			}

			return scheduledFormatTemplates;
		}

	}

	#endregion

	#region DeploymentAppExpander

	/// <summary>
	/// An IAppExpander implementation that can expand a sign app for deployment, including possibly expanding apps
	/// into the AppsPath and copying raw app files (that do not reference the app shell module) to the AppsPath also.
	/// </summary>
	public class DeploymentAppExpander : BaseAppExpander
	{
		#region Fields & Properties

		/// <summary>
		/// True when the target is a player; only then do content variables get local temp-file
		/// paths and does Expand create a temp directory.
		/// </summary>
		private readonly bool _isForPlayer;

		protected Download.IDownloadService DownloadService { get; }

		#endregion

		#region Construction & Destruction

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="isForPlayer">True if target is the player; false if target is the authoring environment.</param>
		public DeploymentAppExpander(bool isForPlayer, Download.IDownloadService downloadService) : base()
		{
			_isForPlayer = isForPlayer;
			AppsPath = ContentManager.Util.Paths.LocalAppsPath;
			DownloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
		}

		#endregion

		private void CreateTempDirectory()
		{
			if (string.IsNullOrEmpty(TempDirectory))
			{
				// Created lazily and only once per instance; Dispose removes it.
				TempDirectory = ContentManager.Util.IO.CreateTempDirectory(null);
			}
		}

		public override IEnumerable<ContentManager.DataModel.ScheduledFormatTemplate> Expand(
			ContentManager.DataModel.Apps.ScheduledSignApp scheduledApp,
			ContentManager.DataModel.Machine machine,
			ContentManager.DataModel.IDataLookupHelper dataHelper,
			out IEnumerable<ContentManager.DataModel.FormatTemplate> templates,
			out IEnumerable<ContentManager.DataModel.Content> contents)
		{
			string appFilePath = null;
			var context = new Download.Context.BasicContext(machine, dataHelper);
			ContentManager.DataModel.DynamicUrl appLocation = scheduledApp.App.DynamicUrl.GetResolved(context);
			var exception = default(Exception);
			ContentManager.DataModel.DeploymentData appDeploymentData = null;
			ContentManager.DataModel.Content[] expandedContents = null;
			ContentManager.DataModel.FormatTemplate[] expandedTemplates = null;
			// The app file may arrive on a download callback thread; Expand blocks on this event
			// until the callback has run, whether it succeeded or failed.
			var fileReadyEvent = new System.Threading.AutoResetEvent(false);
			Action<Download.Cache.CachedDocument, Exception> appFileRetrievedAction = delegate (Download.Cache.CachedDocument cachedDoc, Exception error)
			{
				// With no cached document the resolved location path is used directly; the error
				// argument is not checked, so a failed download surfaces as a failure to open or
				// expand that path.
				appFilePath = (cachedDoc == null ? appLocation.Path : cachedDoc.LocalPath);

				using (var import = new AppImport(appFilePath))
				{
					try
					{
						var manifestFileName = Path.Combine(import.CheckOutputDirectoryAndExpandApp(AppsPath), "Deployment.xml");
						if (!File.Exists(manifestFileName))
						{
							throw new ArgumentException("App " + scheduledApp.App.Manifest + " does not have a deployment file in the working directory.");
						}

						using var serializer = new LenientXmlSerializer<ContentManager.DataModel.DeploymentData>();
						appDeploymentData = serializer.FromFile(manifestFileName);
						appDeploymentData.UpdateReferences();

						// make the paths refer to the woring directory if the resources are part of this app.
						AdjustPaths(import, appDeploymentData, AppsPath);

						expandedTemplates = appDeploymentData.AvailableTemplates;
						expandedContents = appDeploymentData.AvailableContent;
					}
					catch (Exception exc)
					{
						Logging.Logger.Error("Unexpected error while expanding app.", exc);
						// The exception is captured rather than thrown because the callback may
						// run on another thread; Expand rethrows it after the wait.
						exception = exc;
					}
					finally
					{
						// Set in finally so the waiting caller is always released, even when
						// expansion throws.
						fileReadyEvent.Set();
					}
				}
			};

			// Local files run the callback synchronously on the calling thread; the event is
			// already set when WaitOne is reached.
			if (appLocation.IsFile(context))
			{
				// If the file is local, call it immediately.
				appFileRetrievedAction(null, null);
			}
			else
			{
				// A background thread so a pending download does not keep the process alive on
				// shutdown.
				new System.Threading.Thread(delegate ()
				{
					DownloadService.RequestCachedDocument(appLocation, context, Download.Cache.StrategyInfo.File)
								.RetrieveOnceAsync(delegate (Download.Cache.CachedDocument cachedDoc, Exception error)
								{
									appFileRetrievedAction(cachedDoc, error);
								});
				})
				{ IsBackground = true }
					.Start();
			}

			// Waits with no timeout; if the download callback never fires, this call never
			// returns.
			fileReadyEvent.WaitOne();
			if(exception != null)
			{
				// Rethrowing the captured exception object resets its stack trace to this line;
				// the original is in the log.
				throw exception;
			}

			templates = expandedTemplates;
			contents = expandedContents;

			if (_isForPlayer)
				CreateTempDirectory();

			return CreateScheduledTemplates(scheduledApp, appDeploymentData, machine, dataHelper);
		}

		/// <summary>
		/// Changes the paths recorded in the deployment data to reflect locations in a an app expanded into the specified parent directory.
		/// </summary>
		/// <param name="import">Specifies the app import for the source app being expanded.</param>
		/// <param name="deploymentData">Specifies the deployment data for the app being expanded.</param>
		/// <param name="parentDirectory">Specifies the directory, if any, into which the app will be expanded.</param>
		private void AdjustPaths(AppImport import, ContentManager.DataModel.DeploymentData deploymentData, string parentDirectory)
		{
			var appDirectory = import.OutputDirectory(parentDirectory);
			string contentDirectory = Path.Combine(appDirectory, "Content");

			// Make the paths refer to the working directory if the resources are part of this app.
			new Download.Deployment.PathIterator().IteratePathsDeploymentData(deploymentData, delegate (ContentManager.DataModel.DynamicUrl resourceLocation, Download.Context.IPlayerContext context, ref string specifiedPath, string actualPath, object container, ContentManager.DataModel.ILevel source, bool processDirectories)
			{
				var resolvedLocation = resourceLocation.GetResolved(context);
				if (resolvedLocation.IsFile(context))
				{
					var sourcePath = new ResourcePath(resolvedLocation.GetResolved(context).Path);
					// Only resources that are part of this app's Content entries are redirected to
					// the expanded directory; others keep their path.
					if (import.GetContentEntries(contentDirectory).Any(entryPath => entryPath.IsSubdirectoryOf(sourcePath)))
					{
						// Example: a source path Images/logo.png becomes
						// <appDirectory>/Content/Images/logo.png.
						specifiedPath = Path.Combine(contentDirectory, sourcePath.NormalizedPath);
					}
				}
				else if (_isForPlayer && resolvedLocation.IsContent &&
				         resolvedLocation.DeploymentBehavior != ContentManager.DataModel.DeploymentBehavior.PlayFromPath &&
				         resolvedLocation.DeploymentBehavior.ToString() != "ContentManagerWeb" &&
				         resolvedLocation.IsContentVariable)
				{
					ContentManager.DataModel.Apps.SignAppMetaParameter matchedMetaParameter = null;
					var dataRetriever = new Download.ContentDataRetriever(resolvedLocation, context, DownloadService);
					if (import.AppManifest.MetaParameters != null)
					{
						var varName = dataRetriever.VariableName;
						// looks for the metaparameter name. if the name doesn't match, `specifiedPath` stays unchanged
						matchedMetaParameter = import.AppManifest.MetaParameters.FirstOrDefault(
							mp => mp.Name.Equals(varName, StringComparison.CurrentCultureIgnoreCase));
					}

					if (matchedMetaParameter != null)
					{
						var paramControlInfo = new ParameterControlInfo(matchedMetaParameter);
						if (paramControlInfo.DataType == ParameterControlInfo.ParameterDataType.Table &&
						    paramControlInfo.OutputFileName != null)
						{
							CreateTempDirectory();
							// Both the resolved location and the path seen by the iterator now
							// point at the temp file that ComputeParamValues later writes for this
							// parameter.
							resolvedLocation.Path = specifiedPath = Path.Combine(TempDirectory, paramControlInfo.OutputFileName);

							// We have already paved the path to this file. No need to write it out in the iteration pass.
							resolvedLocation.DeploymentBehavior = ContentManager.DataModel.DeploymentBehavior.PlayFromPath;
						}
					}
				}
			});
		}
	}

	#endregion

	#region WebSignDeployAppExpander

	/// <summary>
	/// Splits parameter names into two sets by whether they take JSON or string values; a name can
	/// be in both if added with both flags.
	/// </summary>
	public class UrlDialogParameterInfo
	{
		public UrlDialogParameterInfo()
		{
			JsonParameters = new HashSet<string>();
			StringParameters = new HashSet<string>();
		}

		public ISet<string> JsonParameters { get; }

		public ISet<string> StringParameters { get; }

		public void AddParameter(bool isJsonParameter, string parameter)
		{
			(isJsonParameter ? JsonParameters : StringParameters).Add(parameter);
		}
	}

	#endregion

	#region WebSignDeploymentAppExpander

	/// <summary>
	/// An IAppExpander implementation that can expand a sign app for deployment, including possibly expanding apps
	/// into the AppsPath and copying raw app files (that do not reference the app shell module) to the AppsPath also.
	/// </summary>
	public class WebSignDeploymentAppExpander : DeploymentAppExpander, IDisposable
	{
		#region Construction & Destruction

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="libraryPathTransformer"></param>
		public WebSignDeploymentAppExpander(
			ZALVATRO.Import.Apps.LibraryPathTransformer libraryPathTransformer,
			ZalvaTro.Download.IDownloadService downloadService) : base(true, downloadService)
		{
			// Passes true to the base constructor, so the web expander always follows the player
			// rules.
			LibraryPathTransformer = libraryPathTransformer ?? throw new ArgumentNullException(nameof(libraryPathTransformer));
		}

		/// <summary>
		/// Garbage collection support. Releases any considered worthy of garbage collection.
		/// Ensures base class destructor also gets executed.
		/// </summary>
		~WebSignDeploymentAppExpander()
		{
			// Dispose(bool) is virtual, so this reaches the base cleanup; the base finalizer still
			// runs afterwards, and the cleared TempDirectory keeps a second delete from happening.
			Dispose(false);
		}

		#endregion

		public override IEnumerable<ContentManager.DataModel.ScheduledFormatTemplate> Expand(
			ContentManager.DataModel.Apps.ScheduledSignApp scheduledApp,
			ContentManager.DataModel.Machine machine,
			ContentManager.DataModel.IDataLookupHelper dataHelper,
			out IEnumerable<ContentManager.DataModel.FormatTemplate> templates,
			out IEnumerable<ContentManager.DataModel.Content> contents)
		{
			string appFilePath = null;
			var context = new Download.Context.BasicContext(machine, dataHelper);
			ContentManager.DataModel.DynamicUrl appLocation = scheduledApp.App.DynamicUrl.GetResolved(context);
			var exception = default(Exception);
			ContentManager.DataModel.DeploymentData appDeploymentData = null;
			ContentManager.DataModel.Content[] expandedContents = null;
			ContentManager.DataModel.FormatTemplate[] expandedTemplates = null;
			// One serializer is shared for this call and disposed when Expand returns.
			using var deploymentSerializer = new LenientXmlSerializer<ContentManager.DataModel.DeploymentData>();
			{
				var fileReadyEvent = new System.Threading.AutoResetEvent(false);
				Action<Download.Cache.CachedDocument, Exception> appFileRetrievedAction = delegate (Download.Cache.CachedDocument cachedDoc, Exception error)
				{
					appFilePath = (cachedDoc == null ? appLocation.Path : cachedDoc.LocalPath);

					using var import = new AppImport(appFilePath);
					try
					{
						string appsPath = this.AppsPath;
						string appsDirectory = null;
						string deploymentFile = null; // will be computed in a bit...

						#region Check if Sign App Needs Expanding

						// Compute sign app directory and check whether the modules have been expanded
						// If they haven't, expand them now.
						appsDirectory = import.OutputDirectory(appsPath);
						// Expansion is skipped when the app directory already has files, so a
						// previously expanded copy is reused as it is.
						if (!Directory.Exists(appsDirectory) || IO.IsDirectoryEmpty(appsDirectory))
						{
							import.ExpandApp(appsPath, null);
						}

						// compute the deployment file path...
						deploymentFile = Path.Combine(
							appsDirectory,
							"Deployment.xml");

						// Verify that a deployment configuration file exists in the expanded directory
						if (!File.Exists(deploymentFile))
						{
							// NewDeployment.xml is only a fallback; Deployment.xml is preferred
							// when both exist.
							deploymentFile = Path.Combine(
								appsDirectory,
								"NewDeployment.xml");

							// still does not exist
							if (!File.Exists(deploymentFile))
								throw new ArgumentException(
									"App " + scheduledApp.App.Manifest +
									" does not have a deployment file in the working directory.");
						}

						#endregion

						appDeploymentData = deploymentSerializer.FromFile(deploymentFile);
						appDeploymentData.UpdateReferences();

						var contentDirectory = Path.Combine(appsDirectory, "Content");

						// Adjust paths to account for library:// and other not-"application resource" paths
						Download.Deployment.PathIteratorCallback callback = delegate (ContentManager.DataModel.DynamicUrl resourceLocation, Download.Context.IPlayerContext playerContext, ref string specifiedPath, string actualPath, object container, ContentManager.DataModel.ILevel source, bool processDirectories)
						{
							var resolvedLocation = resourceLocation.GetResolved(playerContext);

							// specify only application resources in Content subdirectory. 
							if (!resolvedLocation.IsFile(playerContext))
								return;

							var sourcePath = new ResourcePath(resolvedLocation.Path);

							// Make sure it's a child of application resources...for an output HTML template or interchangeable content, it may not necessarily be.
							if (!import.GetContentEntries(contentDirectory).Any(entryPath => entryPath.IsSubdirectoryOf(sourcePath)))
							{
								return;
							}

							// ...and transform to a publish output appropriate library:// URL or template://URL and update
							// the resource location in place.
							resourceLocation.Assign(LibraryPathTransformer.Transform(appLocation, import.AppManifest.Version, sourcePath));
							specifiedPath = resourceLocation.Path;
						};

						new Download.Deployment.PathIterator().IteratePathsDeploymentData(appDeploymentData, callback);

						expandedTemplates = appDeploymentData.AvailableTemplates;
						expandedContents = appDeploymentData.AvailableContent;
					}
					catch (Exception exc)
					{
						Logging.Logger.Error("Unexpected error while expanding app.", exc);
						exception = exc;
					}
					finally
					{
						fileReadyEvent.Set();
					}
				};

				if (appLocation.IsFile(context))
				{
					// If the file is local, call it immediately.
					appFileRetrievedAction(null, null);
				}
				else
				{
					new System.Threading.Thread(delegate ()
					{
						DownloadService.RequestCachedDocument(appLocation, context, Download.Cache.StrategyInfo.File)
									.RetrieveOnceAsync(delegate (Download.Cache.CachedDocument cachedDoc, Exception error)
									{
										appFileRetrievedAction(cachedDoc, error);
									});
					})
					{ IsBackground = true }
						.Start();
				}

				fileReadyEvent.WaitOne();
				if(exception != null)
				{
					throw exception;
				}

				templates = expandedTemplates;
				contents = expandedContents;
				// Unlike the player expander, no temp directory is created here, so file-type
				// parameters are not written to disk unless one already exists.
				return CreateScheduledTemplates(scheduledApp, appDeploymentData, machine, dataHelper);
			}
		}

		/// <summary>
		/// Gets or sets the the object permitting certain url:// as file:// resolution.
		/// </summary>
		private ZALVATRO.Import.Apps.LibraryPathTransformer LibraryPathTransformer { get; set; }
	}

	#endregion
}
