/*
 * Captures the UI thread's dispatcher through MVVM Light as the application starts.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace ContentManager.Loader;

public partial class App : Application
{
    public App() => DispatcherHelper.Initialize();
}
