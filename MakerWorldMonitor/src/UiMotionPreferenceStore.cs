using System;
using System.IO;
using System.Text.Json;

namespace MakerWorldMonitor;

public static class UiMotionPreferenceStore
{
    private sealed record Preference(bool Enabled);

    public static void Save(string file, bool enabled)
    {
        var target = Path.GetFullPath(file);
        // The file is written beside the target and then moved over it, so readers never see a
        // half-written preference.
        var temporary = target + ".tmp";
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        try
        {
            File.WriteAllText(
                temporary, JsonSerializer.Serialize(new Preference(enabled)));
            // Overwrite is true so the move replaces an existing preference file.
            File.Move(temporary, target, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }

    /// <summary>
    /// A missing or unreadable preference keeps motion on, the runtime's default.
    /// </summary>
    public static bool Load(string file)
    {
        try
        {
            return !File.Exists(file) ||
                (JsonSerializer.Deserialize<Preference>(File.ReadAllText(file))?.Enabled ?? true);
        }
        catch (Exception) { return true; }
    }
}
