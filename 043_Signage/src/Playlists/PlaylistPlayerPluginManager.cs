/*
 * Loads playlist player plugins through MEF and routes script calls to them. Initialize reads
 * "plugin_" flags from the playlist variables and, only if at least one is set, extends the native
 * DLL search path and builds a composition container. The container scans this assembly plus the
 * configured catalog directories and fills the lazy plugin list. Each requested plugin is then
 * created and handed the player view, which is held only for the duration of that call.
 * ExecuteScript later reaches only plugins that were created this way, and Dispose disposes them
 * before the container.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Plugins;
using ZalvaTro.Contracts.PlayerViews;
using Signage.Scripts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using static Logging;

namespace Signage.Playlists
{
    /// <summary>
    /// Supports the initialization and management of plugins that extend the playlist player.
    /// </summary>
    internal class PlaylistPlayerPluginManager : IDisposable
    {
        // The MEF composition container.
        private CompositionContainer _container;

        /// <summary>
        /// Filled by ComposeParts in CreateContainer; entries are lazy, so a plugin is only
        /// constructed when its Value is first read.
        /// </summary>
        [ImportMany]
        private IEnumerable<Lazy<IPlaylistPlayerPlugin, IPlaylistPlayerPluginMetadata>> _availablePlugins;

        /// View object for the host player.
        private IPlaylistPlayerView _playerView;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlaylistPlayerPluginManager() {}

        /// <summary>
        /// Directories in which to look for plugin DLL's.
        /// </summary>
        public IEnumerable<string> CatalogDirectories { get; set; }

        /// <summary>
        /// Plugin support DLL directory path.
        /// </summary>
        public string DllDirectory { get; set; }

        /// <summary>
        /// Initialize plugins for a playlist.
        /// </summary>
        public void Initialize(IDictionary<string,string> variables, IPlaylistPlayerView playerView)
        {
            // Check the variables.
            var requestedPlugins = RequestedPluginNames(variables);

            // Don't bother initializing if no requested plugins provided.
            if (!requestedPlugins.Any()) return;

            // Do initialization.
            AddSupportingPluginDllToSearchPath();
            // Each call that gets this far builds a new container and reassigns _container and
            // _availablePlugins.
            CreateContainer();

            // Initialize the specified plugins.
            _playerView = playerView;
                // Plugins receive the view in their Initialize call; afterwards the field is
                // cleared, so it is non-null only while plugins are being initialized.
                InitializePlugins(requestedPlugins);
            _playerView = null;
        }

        /// Handle getting the plugins requested in the variables
        private IEnumerable<string> RequestedPluginNames(IDictionary<string,string> variables)
        {
            // For example, "plugin_Clock"="TRUE" yields "Clock", while "plugin_Clock"="yes" or
            // "plugin_"="true" yields nothing. The query is lazy and runs again each time it is
            // enumerated, once for Any and once for InitializePlugins.
            return variables.Where(kv => kv.Key.StartsWith("plugin_", Event.Comparison) && string.Equals(kv.Value, "true", StringComparison.CurrentCultureIgnoreCase))
                            .Select(kv => kv.Key.Substring("plugin_".Length))
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Distinct(Event.Comparer);
        }

        private void AddSupportingPluginDllToSearchPath()
        {
            if (!string.IsNullOrEmpty(DllDirectory))
            {
                // SetDllDirectory changes the process-wide search path for native DLLs that
                // plugins load; zones are cleared only when it succeeds.
                if (PInvoke.SetDllDirectory(DllDirectory))
                {
                    ClearUrlZones(DllDirectory);
                }
                else
                {
                    // The parameterless constructor picks up the last Win32 error code left by the
                    // failed call.
                    var win32Ex = new Win32Exception();
                    Logger.Warn($"{nameof(PlaylistPlayerPluginManager)}: failed to add plugin DLL directory \"{DllDirectory}\".", win32Ex);
                }
            }
        }

        private void CreateContainer()
        {
            try
            {
                var catalog = CreateAggregateCatalog();
                _container = new CompositionContainer(catalog);
                // Satisfies the ImportMany field on this instance from every part found in the
                // catalog.
                _container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException rtlex)
            {
                // A type load failure means some assembly could not be loaded; the handler logs
                // each loader exception and leaves no container.
                HandleContainerTypeLoadException(rtlex);
            }
            catch (Exception ex)
            {
                // With _container null, InitializePlugins does nothing, so the playlist plays
                // without plugins.
                Logger.Error($"{nameof(PlaylistPlayerPluginManager)}: Error initializing composition container. No plugins will be loaded.", ex);
                // Set container to null so that no plugins are initialized at runtime.
                _container = null;
            }
        }

        /// Handle errors when initializing the MEF container (typically without provoking a complete failure)
        private void HandleContainerTypeLoadException(ReflectionTypeLoadException rtlex)
        {
            var sb = new StringBuilder();

            foreach (var ex in rtlex.LoaderExceptions)
            {
                sb.AppendLine(ex.Message);
                // The fusion log is only appended when the loader supplied one, which helps trace
                // which dependency could not be resolved.
                if (ex is FileNotFoundException fnfex)
                {
                    if (!string.IsNullOrEmpty(fnfex.FusionLog))
                    {
                        sb.AppendLine("Fusion Log:");
                        sb.AppendLine(fnfex.FusionLog);
                    }
                }
                sb.AppendLine();
            }

            // All loader messages go into one log entry, each followed by a blank line.
            Logger.Error($"{nameof(PlaylistPlayerPluginManager)}: Error initializing composition container. No plugins will be loaded. Details: {Environment.NewLine}{sb}");
            // Set container to null so that no plugins are initialized at runtime.
            _container = null;
        }

        private AggregateCatalog CreateAggregateCatalog()
        {
            var catalog = new AggregateCatalog();
            // The executing assembly is always added first, so plugins defined in this assembly
            // are found even if no catalog directories are set.
            AddExecutingAssemblyCatalog(catalog);
            AddCatalogDirectoriesCatalogs(catalog);
            return catalog;
        }

        private void AddExecutingAssemblyCatalog(AggregateCatalog catalog)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            try
            {
                // A failure here only skips zone clearing; the assembly catalog is still added
                // below.
                var executingAssemblyDir = Path.GetDirectoryName(executingAssembly.Location);
                ClearUrlZones(executingAssemblyDir);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error getting executing assembly directory.", ex);
            }
            catalog.Catalogs.Add(new AssemblyCatalog(executingAssembly));
        }

        private void AddCatalogDirectoriesCatalogs(AggregateCatalog catalog)
        {
            if (CatalogDirectories != null)
            {
                foreach (var dir in CatalogDirectories)
                {
                    IEnumerable<string> searchDirectories;
                    try
                    {
                        // Only the directory itself and its immediate subdirectories are searched.
                        // For example, "Plugins" with subfolders "A" and "B" yields catalogs for
                        // Plugins, Plugins\A and Plugins\B. If the listing throws, that whole
                        // entry is skipped.
                        searchDirectories = Enumerable.Repeat(dir, 1).Concat(Directory.GetDirectories(dir));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn($"{nameof(PlaylistPlayerPluginManager)}: Error listing catalog directory \"{dir}\". Ignoring.", ex);
                        continue;
                    }
                    foreach (var searchDirectory in searchDirectories)
                    {
                        // Zones are cleared before the DirectoryCatalog is created, so that the
                        // files can be loaded by MEF.
                        ClearUrlZones(searchDirectory);
                        try
                        {
                            // A failure for one directory is logged and the remaining directories
                            // are still added.
                            catalog.Catalogs.Add(new DirectoryCatalog(searchDirectory));
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn($"{nameof(PlaylistPlayerPluginManager)}: Error adding directory catalog directory. Ignoring.", ex);
                        }
                    }
                }
            }
        }

        private void ClearUrlZones(string directory)
        {
            try
            {
                // Every path the helper returns is logged as a warning; a null result logs
                // nothing. Any exception is logged and otherwise ignored, so loading continues.
                var clearedFiles = IOUtilWindows.ClearUrlZonesInDirectory(directory);
                if (clearedFiles != null)
                {
                    foreach (var file in clearedFiles)
                    {
                        Logger.Warn($"The file \"{file}\" had its URL zone deleted so that it could be loaded by MEF. This application cannot detect whether the file is a security risk. If you do not know what this file is used for, contact Contoso.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error clearing URL zone for file in \"{directory}\".", ex);
            }
        }

        /// Handle initializing the plugins using the MEF composition container
        private void InitializePlugins(IEnumerable<string> pluginNames)
        {
            // Both are null when composition failed, so no requested plugin is created.
            if (_container != null && _availablePlugins != null)
            {
                foreach (var pluginName in pluginNames)
                {
                    FindAndInitializePlugin(pluginName);
                }
            }
        }

        private void FindAndInitializePlugin(string pluginName)
        {
            var lazyPlugin = FindPlugin(pluginName);
            if (lazyPlugin == null)
            {
                // A requested name with no matching export is logged and skipped; the other
                // requested plugins still load.
                Logger.Warn("Plugin \"" + pluginName + "\" was requested, but no matching plugin library was found. Ignoring.");
                return;
            }
            InitializePlugin(lazyPlugin);
        }

        private Lazy<IPlaylistPlayerPlugin, IPlaylistPlayerPluginMetadata> FindPlugin(string pluginName)
        {
            // Matching ignores case ordinally, and when several exports share a name the first one
            // in the list wins.
            return _availablePlugins.FirstOrDefault(ap => string.Equals(ap.Metadata.Name, pluginName, StringComparison.OrdinalIgnoreCase));
        }

        private void InitializePlugin(Lazy<IPlaylistPlayerPlugin, IPlaylistPlayerPluginMetadata> lazyPlugin)
        {
            // The guard avoids building the metadata string when info logging is off.
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Instantiating plugin. Metadata: " + DumpMetadata(lazyPlugin.Metadata));
            }

            try
            {
                // Reading Value constructs the plugin, so exceptions from its constructor as well
                // as from Initialize land in the catch below and affect only this plugin.
                lazyPlugin.Value.Initialize(_playerView, Logger);
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing plugin \"" + lazyPlugin.Metadata.Name + "\".", ex);
            }
        }

        private string DumpMetadata(IPlaylistPlayerPluginMetadata metadata)
        {
            return $"Name=\"{metadata.Name}\",Version=\"{metadata.Version}\"";
        }

        /// <summary>
        /// Execute a script for a plugin.
        /// </summary>
        /// <param name="statement">Script invocation to execute.</param>
        /// <returns>
        /// <c>true</c> if the plugin was found among the loaded plugins; <c>false</c> otherwise.
        /// </returns>
        public bool ExecuteScript(ScriptStatement statement)
        {
            // The statement's Index carries the plugin name.
            var pluginName = statement.Index;
            if (string.IsNullOrEmpty(pluginName))
            {
                Logger.Warn($"{nameof(ExecuteScript)}: no plugin name specified. Ignoring invocation.");
                return false;
            }

            bool success = false;
            if (_availablePlugins != null)
            {
                // Find the plugin.
                var lazyPlugin = _availablePlugins.FirstOrDefault(p => p.IsValueCreated && string.Equals(p.Metadata.Name, pluginName, StringComparison.CurrentCultureIgnoreCase));
                // Only plugins already created by Initialize are considered, and names are
                // compared ignoring case under the current culture.
                if (lazyPlugin != null)
                {
                    // True means the plugin was found; it stays true even when the plugin reports
                    // that the script failed.
                    success = true;

                    // Let the plugin try to execute the script.
                    if (!lazyPlugin.Value.ExecuteScript(statement.Method, statement.Args))
                    {
                        // The failure reported by the plugin is only logged; it does not change
                        // the returned value.
                        Logger.WarnFormat("{0}: plugin \"{1}\" reported an error invoking script \"{2}\".", nameof(ExecuteScript), pluginName, statement.Method);
                    }
                }
            }

            if (!success)
            {
                Logger.Warn($"ExecuteScriptForPlugin: plugin \"{pluginName}\" not loaded.");
            }

            return success;
        }

        public bool IsDisposed { get; private set; }

        // Finalizer.
        ~PlaylistPlayerPluginManager() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are ignored once disposal has run.
            if (IsDisposed) return;

            // The finalizer passes false, so from there no plugins or container are touched, only
            // the flag is set.
            if (disposing)
            {
                if (_availablePlugins != null)
                {
                    // Plugins that were never created are skipped, so disposal does not construct
                    // them.
                    foreach (var lazyPlugin in _availablePlugins.Where(p => p.IsValueCreated))
                    {
                        if (lazyPlugin.Value is IDisposable disposable)
                        {
                            try
                            {
                                // An exception from one plugin is logged and the remaining plugins
                                // are still disposed.
                                disposable.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Logger.Error($"Error disposing plugin \"{lazyPlugin.Metadata.Name}\".", ex);
                            }
                        }
                    }
                    // Clearing the list makes a later ExecuteScript find nothing and return false.
                    _availablePlugins = null;
                }

                if (_container != null)
                {
                    // The container is disposed only after the created plugins have been disposed.
                    _container.Dispose();
                    _container = null;
                }
            }

            IsDisposed = true;
        }
    }
}
