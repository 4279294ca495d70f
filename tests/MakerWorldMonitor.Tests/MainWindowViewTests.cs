using System.Text.RegularExpressions;
using Xunit;

namespace MakerWorldMonitor.Tests;

/// <summary>
/// MainWindow.xaml as the markup compiler wires it: its regenerated connector must hook up the
/// same elements as the checked-in src/MainWindow.g.cs, which the window's code was written against.
/// </summary>
public sealed class MainWindowViewTests
{
    internal static string AppFolder()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(folder.FullName, "MakerWorldMonitor"))) folder = folder.Parent!;
        return Path.Combine(folder.FullName, "MakerWorldMonitor");
    }

    /// <summary>
    /// One (id, element type, field, events) per case of IComponentConnector.Connect; the #line
    /// hints, `this.` and the cast form of the root's hookups are left aside.
    /// </summary>
    private static List<(int Id, string? Type, string? Field, string Events)> Connections(string source)
    {
        int start = source.IndexOf("IComponentConnector.Connect(", StringComparison.Ordinal);
        int end = source.IndexOf("IStyleConnector.Connect(", start, StringComparison.Ordinal);
        string connector = source[start..(end < 0 ? source.Length : end)];
        return Regex.Matches(connector, @"case (\d+):(.*?)return;", RegexOptions.Singleline).Select(c =>
        {
            var field = Regex.Match(c.Groups[2].Value, @"this\.(\w+) = \(\(([\w.]+)\)\(target\)\)");
            var events = Regex.Matches(c.Groups[2].Value, @"\.(\w+) \+= new ([\w.<>]+)\((?:this\.)?(\w+)\)")
                .Select(e => $"{e.Groups[1]} {e.Groups[2]} {e.Groups[3]}");
            return (int.Parse(c.Groups[1].Value), field.Success ? field.Groups[2].Value : null,
                field.Success ? field.Groups[1].Value : null, string.Join("; ", events));
        }).ToList();
    }

    [Fact]
    public void RegeneratedConnectorWiresTheSameElementsInTheSameOrder()
    {
        string app = AppFolder();
        string generated = Directory.GetFiles(Path.Combine(app, "obj"), "MainWindow.g.cs", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var expected = Connections(File.ReadAllText(Path.Combine(app, "src", "MainWindow.g.cs")));
        var actual = Connections(File.ReadAllText(generated));
        Assert.Equal(381, expected.Count);
        Assert.Equal(expected, actual);
        // Id 2 is the footer buttons' key style, wired through IStyleConnector.
        Assert.DoesNotContain(actual, c => c.Id == 2);
    }
}
