namespace MakerWorldMonitor;

// The log sink that linked app files call; the app's own App (App.xaml.cs) is WPF.
internal static class App { internal static void Log(string message) { } }
