using System.Windows;

// The default templates of the dialogs' templated controls (ColorPicker, AlphaSlider) live in this
// assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
