using System;
using System.Windows;

namespace ContentManager.UI
{
    /// <summary>
    /// The authoring program's WPF application (created by its start before the main window): it carries the
    /// application resources the hosted WPF views name (AppResources.xaml).
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/ContentManager.UI;component/src/AppResources.xaml", UriKind.Absolute)
            });
        }
    }
}
