/*
 * Event data whose connection string and data source fields start out null, for a handler to fill
 * in.
 */
using System;

namespace ContentManager.Loader;
public class ShowSqlDialogEventArgs : EventArgs
{
    public ShowSqlDialogEventArgs()
    {
    }

    public String ConnectionString { get; set; }
    public String DataSourceName { get; set; }
    public String DataProviderName { get; set; }
}
