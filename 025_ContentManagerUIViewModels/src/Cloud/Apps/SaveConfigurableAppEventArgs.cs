/*
 * Names an app to save, which is required and non-null; SavedFilePath stays settable so the
 * event's receiver can report a path back.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public class SaveConfigurableAppEventArgs : DialogEventArgs
{
    public SaveConfigurableAppEventArgs( string appName )
    {
        AppName = appName ?? throw new ArgumentNullException( nameof( appName ) );
    }

    public string AppName { get; }

    public string SavedFilePath { get; set; }
}
