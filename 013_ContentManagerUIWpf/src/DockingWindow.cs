/*
 * Abstract window base exposing its closing state and close dialog result.
 */
using System.Windows;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Wpf;

public abstract class DockingWindow : Window
{
    public bool IsClosing { get; protected set; }
    public bool? CloseDialogResult { get; protected set; }
}
