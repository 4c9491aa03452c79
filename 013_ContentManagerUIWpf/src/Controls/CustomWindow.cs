using System.Windows;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// Base window of the parameter editor dialogs; their markup names it as the root element.
/// </summary>
public class CustomWindow : Window
{
}
