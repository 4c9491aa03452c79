/*
 * Finds network-tree plug-ins with MEF and keeps them alive for the UI. Initialize sets the native
 * DLL search path to DllDirectory. It then builds a container over the host assembly, every
 * CatalogDirectories entry and each entry's direct subdirectories. Finally it creates and
 * initializes each imported plug-in with the synchronizing object and logger. Each directory's
 * files have their URL zones cleared before it becomes a catalog, so MEF can load them. Failures
 * are logged, not thrown, so one bad plug-in or folder leaves the rest working.
 */
using ContentManager.UI.Plugins;
using ContentManager.Util;
using ZalvaTro.ManagerContracts.Plugins;
using static Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ContentManager.UI.Plugins
{
    internal class NetworkTreePluginManager : IDisposable
    {
        /// <summary>
        /// Handed to every plug-in's Initialize call; the constructor rejects null so plug-ins
        /// never receive one.
        /// </summary>
        private readonly System.ComponentModel.ISynchronizeInvoke _synchronizingObject;
        /// <summary>
        /// Stays null when composition fails, which turns InitializePlugins into a no-op.
        /// </summary>
        private CompositionContainer _container;

        /// <summary>
        /// Filled by Compose in CreateContainer, because the manager adds itself as a part to the
        /// batch; MEF can set this private field. Each Lazy defers construction, so a plug-in
        /// exists only once its Value is read.
        /// </summary>
        [ImportMany]
        private System.Collections.Generic.IEnumerable<System.Lazy<ZalvaTro.ManagerContracts.Plugins.INetworkTreePlugin, ZalvaTro.ManagerContracts.Plugins.INetworkTreePluginMetadata>> _availablePlugins;

        public NetworkTreePluginManager(System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject ?? throw new ArgumentNullException(nameof(synchronizingObject));
        }

        public IEnumerable<string> CatalogDirectories { get; set; }

        public string DllDirectory { get; set; }

        /// <summary>
        /// The order matters because the DLL directory and its zone clearing must be in place
        /// before catalogs load plug-in assemblies, and plug-ins can only be initialized after
        /// Compose has filled _availablePlugins. Set CatalogDirectories and DllDirectory before
        /// calling this.
        /// </summary>
        public void Initialize()
        {
            // ORDER IS VERY IMPORTANT!!!!
            AddSupportingPluginDllToSearchPath();
            CreateContainer();
            InitializePlugins();
        }

        private void AddSupportingPluginDllToSearchPath()
        {
            if (!string.IsNullOrEmpty(DllDirectory))
            {
                if (PInvoke.SetDllDirectory(DllDirectory))
                {
                    ClearUrlZones(DllDirectory);
                }
                else
                {
                    // Created right after the failed call so the parameterless constructor picks
                    // up that call's last Win32 error code; zones in the directory are not cleared
                    // in this case.
                    var exception = new System.ComponentModel.Win32Exception();
                    Logger.Warn("NetworkTreePluginManager: failed to add plugin DLL directory \"" + DllDirectory + "\".", exception);
                }
            }
        }

        private void CreateContainer()
        {
            try
            {
                AggregateCatalog catalog = CreateAggregateCatalog();
                this._container = new CompositionContainer(catalog);
                CompositionBatch batch = new CompositionBatch();
                batch.AddPart(this);
                // Compose can throw a ReflectionTypeLoadException when an assembly's types fail to
                // load; that case gets detailed logging, any other exception a plain error, and
                // both leave _container null.
                _container.Compose(batch);
            }
            catch (ReflectionTypeLoadException rtlex)
            {
                HandleContainerTypeLoadException(rtlex);
            }
            catch (Exception ex)
            {
                Logger.Error("NetworkTreePluginManager: Error initializing composition container. No plugins will be loaded.", ex);
                _container = null;
            }
        }

        private void HandleContainerTypeLoadException(ReflectionTypeLoadException rtlex)
        {
            StringBuilder sb = new StringBuilder();
            // Collects every loader exception message into one error entry, with blank lines
            // between them; for a missing file it adds the assembly binding log when one was
            // recorded.
            foreach (Exception ex in rtlex.LoaderExceptions)
            {
                sb.AppendLine(ex.Message);
                FileNotFoundException fileNotFoundException = ex as FileNotFoundException;
                if (fileNotFoundException != null)
                {
                    if (!string.IsNullOrEmpty(fileNotFoundException.FusionLog))
                    {
                        sb.AppendLine("Fusion Log:");
                        sb.AppendLine(fileNotFoundException.FusionLog);
                    }
                }
                sb.AppendLine();
            }
            Logger.Error("NetworkTreePluginManager: Error initializing composition container. No plugins will be loaded. Details: " + Environment.NewLine + sb);
            _container = null;
        }

        private AggregateCatalog CreateAggregateCatalog()
        {
            AggregateCatalog catalog = new AggregateCatalog();

            AddExecutingAssemblyCatalog(catalog);
            AddCatalogDirectoriesCatalogs(catalog);

            return catalog;
        }

        private void AddExecutingAssemblyCatalog(AggregateCatalog catalog)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            try
            {
                // Clears zones in the folder holding the host assembly; a failure here is only
                // logged and the host catalog is still attempted.
                string location = System.IO.Path.GetDirectoryName(executingAssembly.Location);
                ClearUrlZones(location);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error getting executing assembly directory.", ex);
            }

            // Its parts are read now: a host type that can't load (WPF's where there is no WPF runtime) would otherwise
            // fail the whole composition later, and no plug-in would load.
            try
            {
                var hostCatalog = new AssemblyCatalog(executingAssembly);
                _ = hostCatalog.Parts.Count();
                catalog.Catalogs.Add(hostCatalog);
            }
            catch (Exception ex)
            {
                Logger.Warn("NetworkTreePluginManager: Error reading the executing assembly's parts. Ignoring.", ex);
            }
        }

        private void AddCatalogDirectoriesCatalogs(AggregateCatalog catalog)
        {
            if (CatalogDirectories != null)
            {
                foreach (string baseCatalogDirectory in CatalogDirectories)
                {
                    // Puts the base directory first, then its direct subdirectories. A base
                    // directory that can't be listed is skipped.
                    IEnumerable<string> directories;
                    try
                    {
                        // GetDirectories runs eagerly here, inside the try, even though Concat is
                        // lazy, so listing errors are caught before the loop. Example: base
                        // "plugins" containing "a", which contains "b", yields "plugins" and
                        // "plugins\a"; "b" is never searched.
                        directories = Enumerable.Repeat(baseCatalogDirectory, 1).Concat((Directory.GetDirectories(baseCatalogDirectory)));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("NetworkTreePluginManager: Error listing catalog directory. Ignoring.", ex);
                        continue;
                    }
                    foreach (string directory in directories)
                    {
                        // Zones are cleared first because DirectoryCatalog loads the directory's
                        // *.dll files when constructed; a directory whose catalog fails is logged
                        // and skipped while the rest continue.
                        ClearUrlZones(directory);
                        DirectoryCatalog directoryCatalog=null;
                        try
                        {
                             directoryCatalog = new DirectoryCatalog(directory);

                            catalog.Catalogs.Add(directoryCatalog);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("NetworkTreePluginManager: Error adding directory catalog directory. Ignoring.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every exception is swallowed and logged, so zone clearing never stops initialization.
        /// Each file name the helper returns is logged as a warning; a null result logs nothing.
        /// </summary>
        private void ClearUrlZones(string directory)
        {
            try
            {
                IEnumerable<string> files = IOUtilWindows.ClearUrlZonesInDirectory(directory);
                if (files is not null)
                {
                    foreach (var file in files)
                    {
                        Logger.Warn("The file \"" + file + "\" had its URL zone deleted so that it could be loaded by MEF. This application cannot detect whether the file is a security risk. If you do not know what this file is used for, contact ZALVATRO.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Error clearing URL zone for file in \"" + directory + "\".", ex);
            }
        }

        private void InitializePlugins()
        {
            if (_container != null && _availablePlugins != null)
            {
                foreach (Lazy<INetworkTreePlugin, INetworkTreePluginMetadata> lazyPlugin in _availablePlugins)
                {
                    InitializePlugin(lazyPlugin);
                }
            }
        }

        private void InitializePlugin(Lazy<INetworkTreePlugin, INetworkTreePluginMetadata> lazyPlugin)
        {
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Instantiating plugin. Metadata: " + DumpMetadata(lazyPlugin.Metadata));
            }
            try
            {
                // Reading Value constructs the plug-in. If Initialize then throws, that instance
                // still counts as created and shows up in ActivePlugins and FindPlugin. A plug-in
                // that fails to construct is logged and the loop moves on.
                lazyPlugin.Value.Initialize(_synchronizingObject, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing plugin \"" + lazyPlugin.Metadata.Name + "\".", ex);
            }
        }

        /// <summary>
        /// Produces text like Name="Map",Version="1.0" from the metadata's Name and Version.
        /// </summary>
        private string DumpMetadata(INetworkTreePluginMetadata metadata)
        {
            return "Name=\"" + metadata.Name + "\",Version=\"" + metadata.Version + "\"";
        }

        /// <summary>
        /// Returns the first created plug-in whose metadata Name matches ignoring case, so "map"
        /// finds a plug-in named "Map". It returns null when none matches, after Dispose, or when
        /// composition never ran. Null or empty names throw.
        /// </summary>
        public INetworkTreePlugin FindPlugin(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
            {
                throw new ArgumentNullException(nameof(pluginName));
            }
            return _availablePlugins?.FirstOrDefault(p => p.IsValueCreated && string.Equals(p.Metadata.Name, pluginName, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>
        /// Only created plug-ins are listed, and the query is re-evaluated on each enumeration;
        /// reading this after Dispose gives an empty sequence.
        /// </summary>
        public IEnumerable<INetworkTreePlugin> ActivePlugins
        {
            get
            {
                if (_availablePlugins == null)
                {
                    return Enumerable.Empty<INetworkTreePlugin>();
                }
                return _availablePlugins.Where(p => p.IsValueCreated).Select(p => p.Value);
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The finalizer path only marks the instance disposed; the plug-ins and the container are
        /// left alone.
        /// </summary>
        ~NetworkTreePluginManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose managed resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once; later calls return at the first check. With disposing true, each created
        /// plug-in that implements IDisposable is disposed in its own try, so one failure doesn't
        /// stop the others. The import is then cleared so lookups return nothing, and the container
        /// is disposed last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (_availablePlugins != null)
                {
                    foreach (Lazy<INetworkTreePlugin, INetworkTreePluginMetadata> plugin in _availablePlugins.Where(p => p.IsValueCreated))
                    {
                        if (plugin.Value is IDisposable c)
                        {
                            try
                            {
                                c.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Error disposing plugin \"" + plugin.Metadata.Name + "\".", ex);
                            }
                        }
                    }
                    _availablePlugins = null;
                }

                if (_container != null)
                {
                    _container.Dispose();
                    _container = null;
                }
            }

            IsDisposed = true;
        }
    }
}
