using System.Diagnostics;
using Xunit;

// Main ends in Environment.Exit, so each test runs the built exe under Mono in a fresh folder, as its users do.
public class ProgramTests : IDisposable
{
    static readonly string Built = Path.Combine(AppContext.BaseDirectory, "../../../../../src/bin/Debug/net48");
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    (string, int) Run()
    {
        foreach (var f in new[] { "FixDupeId.exe", "Newtonsoft.Json.dll" })
            File.Copy(Path.Combine(Built, f), Path.Combine(dir, f));
        var p = Process.Start(new ProcessStartInfo("mono", "FixDupeId.exe")
            { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true })!;
        p.StandardInput.Close();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (output, p.ExitCode);
    }

    [Fact]
    public void OutsideAServerFolderSaysWhereToPutIt()
    {
        var (output, code) = Run();
        Assert.Contains("Put this file where you have server executable", output);
        Assert.Equal(0, code);
        Assert.Equal(2, Directory.GetFileSystemEntries(dir).Length);
    }
}
