// Data lives under %LOCALAPPDATA%\MakerWorld Dashboard. Data of the previous
// product version is copied once; source files are never deleted.
using System;
using System.IO;
using System.Linq;

namespace MakerWorldMonitor;

static class AppPaths
{
    /// <summary>
    /// Recomputed on every access from the current user's local application data folder.
    /// </summary>
    public static string DataDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MakerWorld Dashboard");
    public static string LogDirectory => Path.Combine(DataDirectory, "Logs");
    /// <summary>
    /// Read only by the migration; files found here are copied and never modified.
    /// </summary>
    private static string LegacyDirectory => Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "CyvaVo", "MakerWorldMonitor");
    /// <summary>
    /// Its presence means a complete copy has already finished, so later starts skip the migration.
    /// </summary>
    private static string MigrationMarker => Path.Combine(DataDirectory, "migration-from-legacy-v1.5.0.done");

    /// <summary>
    /// Copies every legacy file that ShouldSkip does not exclude into DataDirectory, keeping
    /// relative paths. The in-progress flag lets an interrupted run resume. The done-marker is
    /// written only when every copy succeeded, so a partial run is retried on the next start. Any
    /// exception ends the attempt, writes a migration log line and is swallowed.
    /// </summary>
    public static void TryMigrateLegacyData()
    {
        try
        {
            if (!Directory.Exists(LegacyDirectory) || File.Exists(MigrationMarker))
                return;
            // This flag is created before the first copy and deleted only after success. If it is
            // still present at the next start, the run is treated as interrupted.
            string inProgress = Path.Combine(DataDirectory, "legacy-migration-in-progress-v1.5.0.flag");
            // Any one of these paths counts as existing data in the new profile.
            bool newProfileHasData = File.Exists(Path.Combine(DataDirectory, "active-account-v1.4.0.txt"))
                || File.Exists(Path.Combine(DataDirectory, "data-v08.json"))
                || Directory.Exists(Path.Combine(DataDirectory, "Accounts"))
                || Directory.Exists(Path.Combine(DataDirectory, "HiddenEngine"));
            // An interrupted migration is resumed; otherwise a profile that
            // already holds data is left alone.
            if (!File.Exists(inProgress) && newProfileHasData)
                return;
            Directory.CreateDirectory(DataDirectory);
            File.WriteAllText(inProgress, "Copying local data from previous version. Source is never deleted.");
            bool ok = true;
            foreach (string source in Directory.EnumerateFiles(LegacyDirectory, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(LegacyDirectory, source);
                if (ShouldSkip(rel))
                    continue;
                string target = Path.Combine(DataDirectory, rel);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    if (File.Exists(target))
                    {
                        // Existing data wins; never overwrite it.
                        continue;
                    }
                    // Copying to a side name and then moving keeps a half-written file from
                    // appearing under the target name. overwrite true replaces a leftover from an
                    // earlier attempt.
                    string temporary = target + ".migrating";
                    File.Copy(source, temporary, overwrite: true);
                    File.Move(temporary, target, overwrite: false);
                }
                catch (Exception ex)
                {
                    // One failed file does not stop the loop. It only blocks the done-marker, so
                    // the next start retries, and files already copied are skipped as existing.
                    ok = false;
                    TryWriteMigrationLog("COPY FAILED " + rel + ": " + ex.Message);
                }
            }
            if (ok)
            {
                File.WriteAllText(MigrationMarker, DateTimeOffset.Now.ToString("O"));
                File.Delete(inProgress);
                TryWriteMigrationLog("Legacy user data copied successfully; original kept unchanged.");
            }
            else
            {
                TryWriteMigrationLog("Legacy data migration partially completed. Old data remains untouched.");
            }
        }
        catch (Exception ex)
        {
            TryWriteMigrationLog("Legacy migration aborted: " + ex.Message);
        }
    }

    /// <summary>
    /// Excludes lock, temporary and singleton files by name, and anything under a cache folder at
    /// any depth. For example, "Profile\Code Cache\js\a" splits into parts that include "Code
    /// Cache" and is skipped, while "Profile\data.json" is copied. Matching ignores case.
    /// </summary>
    private static bool ShouldSkip(string relative)
    {
        string file = Path.GetFileName(relative);
        if (file.EndsWith(".lock", StringComparison.OrdinalIgnoreCase)
            || file.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)
            || file.EndsWith(".migrating", StringComparison.OrdinalIgnoreCase)
            || file.Equals("SingletonLock", StringComparison.OrdinalIgnoreCase)
            || file.Equals("SingletonCookie", StringComparison.OrdinalIgnoreCase)
            || file.Equals("SingletonSocket", StringComparison.OrdinalIgnoreCase))
            return true;
        var parts = relative.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]);
        string[] caches = ["Cache", "Code Cache", "GPUCache", "DawnCache", "ShaderCache", "GrShaderCache"];
        return parts.Any(p => ((ReadOnlySpan<string>)caches).Contains(p, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Logging failures are swallowed so the migration itself never throws from here.
    /// </summary>
    private static void TryWriteMigrationLog(string text)
    {
        try { Directory.CreateDirectory(LogDirectory); File.AppendAllText(Path.Combine(LogDirectory, "migration.log"),
            "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + text + Environment.NewLine); }
        catch { }
    }
}
