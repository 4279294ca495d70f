namespace MakerWorldMonitor;

// The app's log sink for the linked files; App.xaml.cs is WPF and cannot be linked.
internal static class App { internal static void Log(string message) { } }
