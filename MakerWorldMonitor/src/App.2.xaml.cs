/*
 * Provides the app's three-part version string and a shared text log beside the executable; writes
 * are serialized under one lock, and any write failure is swallowed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Media;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;

namespace MakerWorldMonitor;

public partial class App : Application
{
    public static string Version => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
    public static readonly string UpdateRepository = "BririTro/LandeRen";

    public static string LogFile => Path.Combine(AppContext.BaseDirectory, "LandeRen.log");
    public static readonly object LogLock = new();

    /// <summary>
    /// Formats one timestamped line and appends it under LogLock; any exception, such as a locked
    /// or read-only file, is swallowed so logging cannot break the caller.
    /// </summary>
    public static void Log(string message)
    {
        try
        {
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";

            lock (LogLock)
            {
                File.AppendAllText(LogFile, line);
            }
        }
        catch { }
    }
}
