/*
 * Starts the desktop application in a fixed order and holds its shared logging and error
 * reporting. OnStartup verifies the installed release and checks the history schema without
 * migration. It then claims a per-session mutex and an exclusive lock file, repeats the schema
 * check with migration allowed, copies legacy data and opens the main window. A failure at any
 * step goes through Fail, which logs it, shows a message and exits with code 1. The mutex and the
 * lock file stay in fields until OnExit releases them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.Json;
using System.Windows;
using MakerWorldMonitor.Release;

namespace MakerWorldMonitor;

public partial class App : Application
{
    internal static string UiLanguage { get; set; } = ObdazoLocale.SystemLanguage();
    private Mutex? instanceMutex;
    /// <summary>
    /// True only when this process created the mutex. A Mutex opened with createdNew false is not
    /// owned, so OnExit must not release it.
    /// </summary>
    private bool ownsInstanceMutex;
    /// <summary>
    /// Held open with FileShare.None from startup until OnExit, so no other process can open the
    /// same lock file meanwhile.
    /// </summary>
    private FileStream? historyWriteLock;
    static string T(string key) => ObdazoLocale.Text(UiLanguage, key, "", "");
    public static string LogPath => Path.Combine(AppPaths.LogDirectory, "MakerWorldMonitor.log");

    protected override void OnExit(ExitEventArgs e)
    {
        ActionDiagnostics.Flush();
        try
        {
            // ReleaseMutex throws ApplicationException when the calling thread does not own the
            // mutex. That is ignored so the finally block still disposes both handles.
            if (ownsInstanceMutex)
                instanceMutex?.ReleaseMutex();
        }
        catch (ApplicationException) { }
        finally
        {
            instanceMutex?.Dispose();
            historyWriteLock?.Dispose();
        }

        base.OnExit(e);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The process keeps running until Shutdown is called explicitly. Once the main window is
        // shown, the mode switches so that closing that window ends the app.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        // A probe run with exactly this one argument exits with 0 when the WebView2 runtime is
        // found. It exits with 20 when the runtime is not found or the check throws.
        if (e.Args is ["--check-webview2"])
        {
            try { Shutdown(WebViewRuntime.Discover() ? 0 : 20); }
            catch { Shutdown(20); }
            return;
        }
        // The handlers are attached only after the probe, so the probe path never installs them.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, a) =>
            Log("APPDOMAIN FATAL: " + Describe(a.ExceptionObject as Exception));

        try
        {
            ReleaseIntegrity.VerifyInstalled(AppContext.BaseDirectory);
        }
        catch (Exception ex)
        {
            Fail("Release integrity", ex); return;
        }

        // This first schema check runs before any lock is taken and with migration disallowed.
        // Access-denied errors get their own category.
        try { SchemaFloor.Check(allowMigration: false); }
        catch (UnauthorizedAccessException ex) { Fail("History access denied", ex); return; }
        catch (Exception ex) { Fail("Incompatible or damaged history schema", ex); return; }

        // The mutex is requested as initially owned. The Local\ prefix scopes the name to the
        // current session, which is why the lock file below is also needed.
        instanceMutex = new Mutex(true, @"Local\LandeRen_Personal_History_v1", out bool createdNew);
        ownsInstanceMutex = createdNew;
        if (!createdNew)
        {
            MessageBox.Show(T("LandeRen is already running. Do not start another instance against the same transaction history."),
                T("LandeRen — history protected"), MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown();
            return;
        }

        // A mutex alone is not enough history protection: keep an exclusive
        // lock file open for the process lifetime.
        try
        {
            Directory.CreateDirectory(AppPaths.DataDirectory);
            // The low 16 bits of an IOException HResult hold the Win32 error code. Only codes 32
            // and 33 are reported as the history being open elsewhere; other IO errors fall
            // through to Fail.
            historyWriteLock = new FileStream(Path.Combine(AppPaths.DataDirectory, "history-single-writer-v1.lock"),
                FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException ex) when ((ex.HResult & 0xFFFF) is 32 or 33)
        {
            MessageBox.Show(T("Transaction history is already open in another process or session. Close the other instance before starting LandeRen."),
                T("LandeRen — history write lock"), MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown(1);
            return;
        }
        catch (UnauthorizedAccessException ex)
        {
            MessageBox.Show(T("Cannot obtain exclusive write access to the history folder: ") + "\n" + T("Technical details") + ": " + ex.Message,
                T("LandeRen — history access denied"), MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
            return;
        }
        catch (Exception ex) { Fail("Local history storage", ex); return; }

        // The check with migration allowed is reached only while both the mutex and the lock file
        // are held.
        try { SchemaFloor.Check(allowMigration: true); }
        catch (Exception ex) { Fail("History schema checkpoint", ex); return; }

        // TryMigrateLegacyData catches and logs its own errors, so startup continues whatever it
        // reports.
        AppPaths.TryMigrateLegacyData();
        // Failures here are categorised by the innermost exception first. For example, a
        // XamlParseException whose base exception is a JsonException is reported as damaged local
        // data. Only a XamlParseException with no matching root becomes a WPF initialization
        // error.
        try
        {
            Log("=== LANDEREN 1.0.0 FREE START " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ===");
            var window = new MainWindow();
            MainWindow = window;
            window.Show();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }
        catch (Exception ex) { var root = ex.GetBaseException(); Fail(
            root is UnauthorizedAccessException ? "History access denied" :
            root is InvalidDataException or JsonException ? "Damaged local data" :
            root.GetType().FullName?.Contains("WebView2") == true ? "WebView2 initialization" :
            ex is System.Windows.Markup.XamlParseException ? "WPF initialization" : "Application startup", ex); }
    }

    /// <summary>
    /// Builds one line: the type name, HResult as eight uppercase hex digits, and the stack frames
    /// as Type.Method joined by " &gt; ". Each inner exception is then appended after " / " in the
    /// same form, through recursion. No source file information is captured.
    /// </summary>
    static string Describe(Exception? ex)
    {
        if (ex is null) return "Unknown error";
        var frames = new StackTrace(ex, false).GetFrames();
        return ex.GetType().Name + " 0x" + ex.HResult.ToString("X8") + " " + string.Join(" > ",
            frames.Select(f => f.GetMethod()?.DeclaringType?.Name + "." + f.GetMethod()?.Name))
            + (ex.InnerException is null ? "" : " / " + Describe(ex.InnerException));
    }

    /// <summary>
    /// The category text is shown untranslated, together with the log path, and the process exits
    /// with code 1.
    /// </summary>
    void Fail(string category, Exception ex)
    {
        Log("STARTUP FATAL: " + category + " " + Describe(ex));
        MessageBox.Show(T("LandeRen could not start.") + "\n\n" + category + "\n" + T("Log file") + ": " + LogPath,
            T("LandeRen - startup error"), MessageBoxButton.OK, MessageBoxImage.Error);
        Shutdown(1);
    }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Log("UI ERROR: " + Describe(e.Exception));
        MessageBox.Show(T("ERROR") + "\n\n" + T("Technical details") + ":\n" + Describe(e.Exception) + "\n\n" + T("Log file") + ":\n" + LogPath,
            T("LandeRen - error"), MessageBoxButton.OK, MessageBoxImage.Error);
        // Marking the exception handled keeps the application running after the message is
        // dismissed.
        e.Handled = true;
    }

    /// <summary>
    /// A single process-wide lock orders log writes from every thread.
    /// </summary>
    static readonly object logFileLock = new();

    /// <summary>
    /// Appends a line to the log. A log larger than 20 MB is moved to
    /// .previous first.
    /// </summary>
    public static void Log(string message)
    {
        // The outer catch means Log never throws, so the exception handlers can call it safely. A
        // failed rotation is ignored, and the line is still appended to the current file.
        try
        {
            lock (logFileLock)
            {
                Directory.CreateDirectory(AppPaths.LogDirectory);
                try
                {
                    if (File.Exists(LogPath) && new FileInfo(LogPath).Length > 20L * 1024 * 1024)
                    {
                        string previous = LogPath + ".previous";
                        File.Move(LogPath, previous, overwrite: true);
                    }
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
                File.AppendAllText(LogPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}\n");
            }
        }
        catch { }
    }
}
