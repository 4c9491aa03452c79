/*
 * Drives the data connection dialog to create or edit a connection's source name, provider name
 * and connection string. A load option decides which sources and providers the dialog offers.
 * Under the full option, stored names are mapped back to the dialog's objects so the previous
 * selection is preselected. After OK, the selected source and provider are read back as names.
 * Only the create path writes that selection back to the supplied configuration, and only when the
 * dialog's save-selection option is on.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Data.ConnectionUI;

namespace ContentManager.UI
{

    public class DataConnectionConfiguration
    {
        /// <summary>
        /// Name-keyed lookups, rebuilt on each full load, used only to turn stored names back into
        /// dialog objects for preselection.
        /// </summary>
        private IDictionary<string, DataSource> _dataSources;
        private IDictionary<string, DataProvider> _dataProviders;

        /// <summary>
        /// Instantiate a new connection properties.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="loadOptions"></param>
        /// <param name="config"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public bool NewConnectionProperties(IWin32Window owner, DataConnectionLoadOptions loadOptions, IDataSourceConfiguration config, out DataConnectionProperties properties)
        {
            bool rv = false;

            // Left at its default and false is returned when the user cancels.
            properties = default(DataConnectionProperties);

            DataConnectionDialog dcd = new DataConnectionDialog();
            LoadConfiguration(dcd, loadOptions, config);

            if (DataConnectionDialog.Show(dcd, owner) == DialogResult.OK)
            {
                string dataSource;
                string dataProvider;
                GetSelectedDataSourceAndDataProvider(dcd, out dataSource, out dataProvider);
                properties.DataSourceName = dataSource;
                properties.DataProviderName = dataProvider;
                properties.ConnectionString = dcd.ConnectionString;
                // The configuration is written only after OK, so a cancelled dialog leaves it
                // unchanged.
                SaveConfiguration(dcd, config);

                rv = true;
            }

            return rv;
        }

        public bool EditOleDbConnectionProperties(IWin32Window owner, string connectionString, out DataConnectionProperties modifiedProperties)
        {
            // Only the connection string is set; the source and provider names stay null, which
            // the OLE DB load branch does not use anyway.
            DataConnectionProperties existingProperties = new DataConnectionProperties()
                {
                ConnectionString = connectionString
            };

            // The connection string is assigned as it is, so the provider is taken from the
            // string itself.
            return EditConnectionProperties(owner, existingProperties, DataConnectionLoadOptions.OleDbOnly, out modifiedProperties);
        }

        /// <summary>
        /// Edit the given connection properties.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="existingProperties"></param>
        /// <param name="loadOptions"></param>
        /// <param name="modifiedProperties"></param>
        /// <returns></returns>
        public bool EditConnectionProperties(IWin32Window owner, DataConnectionProperties existingProperties, DataConnectionLoadOptions loadOptions, out DataConnectionProperties modifiedProperties)
        {
            bool rv = false;
            modifiedProperties = default(DataConnectionProperties);

            string providerName = existingProperties.DataProviderName;
            string sourceName = existingProperties.DataSourceName;
            string connectionString = existingProperties.ConnectionString;

            DataConnectionDialog dcd = new DataConnectionDialog();
            // Unlike NewConnectionProperties, editing never writes the selection back to a
            // configuration.
            LoadConfiguration(dcd, loadOptions, sourceName, providerName);
            dcd.ConnectionString = connectionString;

            if (DataConnectionDialog.Show(dcd, owner) == DialogResult.OK)
            {
                string dataSource;
                string dataProvider;
                GetSelectedDataSourceAndDataProvider(dcd, out dataSource, out dataProvider);
                modifiedProperties.DataSourceName = dataSource;
                modifiedProperties.DataProviderName = dataProvider;
                modifiedProperties.ConnectionString = dcd.ConnectionString;

                rv = true;
            }

            return rv;
        }

        private void LoadConfiguration(DataConnectionDialog dialog, DataConnectionLoadOptions loadOptions, string dataSourceName, string dataProviderName)
        {
            // SQL Server only: the dialog gets a fresh source built from the shared SQL source's
            // names, holding just the SQL provider, instead of the shared source object.
            if (loadOptions == DataConnectionLoadOptions.SqlServerOnly)
            {
                DataSource dataSource = new DataSource(DataSource.SqlDataSource.Name, DataSource.SqlDataSource.DisplayName);
                dataSource.Providers.Add(DataProvider.SqlDataProvider);
                dialog.DataSources.Add(dataSource);
            }
            else if (loadOptions == DataConnectionLoadOptions.OleDbOnly)
            {
                // OLE DB only: the unspecified source is offered with a single OLE DB provider.
                dialog.UnspecifiedDataSource.Providers.Add(new DataProvider("System.Data.OleDb", ".NET Framework Data Provider for OLE DB"));
                dialog.DataSources.Add(dialog.UnspecifiedDataSource);
            }
            else
            {
                // Every other load option offers the full set and restores the stored selection.
                LoadAllConfigurations(dialog, dataSourceName, dataProviderName);
            }
        }

        private void LoadConfiguration(DataConnectionDialog dialog, DataConnectionLoadOptions loadOptions, IDataSourceConfiguration config)
        {
            LoadConfiguration(dialog, loadOptions, config.DataSource, config.DataProvider);
        }

        private void LoadAllConfigurations(DataConnectionDialog dialog, string dataSourceName, string dataProviderName)
        {
            dialog.DataSources.Add(DataSource.SqlDataSource);
            dialog.DataSources.Add(DataSource.SqlFileDataSource);
            // The unspecified source gets the SQL provider here, so it is offered alongside the
            // SQL and SQL file sources.
            dialog.UnspecifiedDataSource.Providers.Add(DataProvider.SqlDataProvider);
            dialog.DataSources.Add(dialog.UnspecifiedDataSource);

            _dataSources = new Dictionary<string , DataSource>();
            _dataSources.Add(DataSource.SqlDataSource.Name, DataSource.SqlDataSource);
            _dataSources.Add(DataSource.SqlFileDataSource.Name, DataSource.SqlFileDataSource);
            // The unspecified source is keyed by DisplayName because
            // GetSelectedDataSourceAndDataProvider reports it by DisplayName. Picking it and
            // saving therefore stores its DisplayName, which this map finds again on the next
            // load.
            _dataSources.Add(dialog.UnspecifiedDataSource.DisplayName, dialog.UnspecifiedDataSource);
            _dataProviders = new Dictionary<string, DataProvider>();
            _dataProviders.Add(DataProvider.SqlDataProvider.Name, DataProvider.SqlDataProvider);

            DataSource dataSource = null;
            // An empty or unknown source name leaves the dialog's own default selection in place.
            if (!string.IsNullOrEmpty(dataSourceName) && _dataSources.TryGetValue(dataSourceName, out dataSource))
            {
                dialog.SelectedDataSource = dataSource;
            }


            DataProvider dataProvider = null;
            // Only the SQL provider is registered, so any other stored provider name is ignored.
            if (!string.IsNullOrEmpty(dataProviderName) && _dataProviders.TryGetValue(dataProviderName, out dataProvider))
            {
                dialog.SelectedDataProvider = dataProvider;
            }


        }

        /// <summary>
        /// Save the configuration of the data connection.
        /// </summary>
        /// <param name="dcd"></param>
        /// <param name="config"></param>
        private void SaveConfiguration(DataConnectionDialog dcd, IDataSourceConfiguration config)
        {
            // When the dialog's save-selection option is off, the configuration keeps its earlier
            // values.
            if (dcd.SaveSelection)
            {
                string dataSource;
                string dataProvider;
                GetSelectedDataSourceAndDataProvider(dcd, out dataSource, out dataProvider);
                config.DataProvider = dataProvider;
                config.DataSource = dataSource;
            }
        }

        private void GetSelectedDataSourceAndDataProvider(DataConnectionDialog dcd, out string dataSource, out string dataProvider)
        {
            DataSource tmpDataSource = dcd.SelectedDataSource;
            dataSource = null;
            dataProvider = null;
            if (tmpDataSource != null)
            {
                // A reference comparison; only the dialog's own unspecified source instance is
                // reported by DisplayName, and every other source by Name.
                if (tmpDataSource == dcd.UnspecifiedDataSource)
                {
                    dataSource = tmpDataSource.DisplayName;
                }
                else
                {
                    dataSource = tmpDataSource.Name;
                }

            }

            // The provider is read independently of the source, and each name is null when nothing
            // is selected.
            DataProvider tmpDataProvider = dcd.SelectedDataProvider;
            if (tmpDataProvider != null)
            {
                dataProvider = tmpDataProvider.Name;
            }
        }
    }
}
