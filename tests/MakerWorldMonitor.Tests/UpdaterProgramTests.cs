/*
 * Runs a private copy of the built updater through dotnet and checks its exit code, standard
 * output and standard error. The constructor copies the program into a fresh temporary folder,
 * each test calls Run with its arguments, and Dispose deletes the folder. Usage errors end with
 * code 2, and failed checks end with code 10.
 */
using System.Diagnostics;
using Xunit;

namespace MakerWorldMonitor.Tests;

/// <summary>The built updater, run as its users run it: arguments in, exit code and output out.</summary>
public sealed class UpdaterProgramTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own install folder.
    /// </summary>
    private readonly string install = Directory.CreateTempSubdirectory("updater-install-").FullName;

    public UpdaterProgramTests()
    {
        // A copy of the built program in a folder of its own, which holds no free-release.json.
        foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "LandeRenUpdateVerifier.*"))
            File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
    }

    public void Dispose() => Directory.Delete(install, true);

    private (int Code, string Output, string Error) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // The dll is launched from the copied folder, so it sees only the files copied there plus
        // any the test writes.
        start.ArgumentList.Add(Path.Combine(install, "LandeRenUpdateVerifier.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Standard output is read asynchronously while standard error is read synchronously, so
        // neither redirected pipe can fill up and block the child process.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result, error);
    }

    [Theory]
    [InlineData()]
    [InlineData("--help")]
    [InlineData("--preflight", "somewhere", "sideways")]
    public void NoOrUnknownArgumentsPrintTheUsage(params string[] args)
    {
        var (code, output, error) = Run(args);
        // Usage text goes only to standard error, so standard output stays empty.
        Assert.Equal(2, code);
        Assert.Equal("", output);
        Assert.StartsWith("Use --verify-release, --verify-update <catalog> <installer>", error);
    }

    [Fact]
    public void VerifyReleaseWithoutManifestFails()
    {
        var (code, output, error) = Run("--verify-release");
        Assert.Equal(10, code);
        Assert.DoesNotContain("Release verified", output);
        Assert.StartsWith("Verification or update failed: FileNotFoundException", error);
    }

    [Fact]
    public void VerifyUpdateCannotCheckTheSignatureWithoutThePublisherKey()
    {
        string catalog = Path.Combine(install, "catalog.json"), installer = Path.Combine(install, "setup.exe");
        // The catalog parses as JSON, so the expected InvalidDataException comes from the
        // signature check, not from a missing file.
        File.WriteAllText(catalog, "{\"payload\":\"e30=\",\"signature\":\"AAAA\"}");
        File.WriteAllBytes(installer, [1, 2, 3]);
        var (code, output, error) = Run("--verify-update", catalog, installer);
        Assert.Equal(10, code);
        Assert.DoesNotContain("Installer verified", output);
        Assert.StartsWith("Verification or update failed: InvalidDataException", error);
    }

    [Theory]
    [InlineData("--preflight", "target", "upgrade")]
    [InlineData("--preflight", "target", "restore")]
    [InlineData("--update")]
    public void PreflightAndUpdateStopAtTheReleaseCheck(params string[] args)
    {
        // Valid preflight modes and --update still need the release manifest first, so they fail
        // the same way --verify-release does.
        var (code, _, error) = Run(args);
        Assert.Equal(10, code);
        Assert.StartsWith("Verification or update failed: FileNotFoundException", error);
    }
}
