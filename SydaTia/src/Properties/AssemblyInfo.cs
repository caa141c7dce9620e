using System.Windows;

// Generic.xaml of this assembly holds the styles of its own controls.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
