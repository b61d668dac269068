/*
 * Builds fake profile folders in a fresh temp directory, copies the built exe and its JSON library
 * there, and runs it under Mono with input closed. Then it checks the rewritten character.json
 * files, the console text and the exit code.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using Xunit;

// Main ends in Environment.Exit, so each test runs the built exe under Mono in a fresh folder, as its users do.
public class ProgramTests : IDisposable
{
    static readonly string Built = Path.Combine(AppContext.BaseDirectory, "../../../../../src/bin/Debug/net48");
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
    /// deletes it afterwards.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    (string, int) Run()
    {
        foreach (var f in new[] { "FixDupeId.exe", "Newtonsoft.Json.dll" })
            File.Copy(Path.Combine(Built, f), Path.Combine(dir, f));
        var p = Process.Start(new ProcessStartInfo("mono", "FixDupeId.exe")
            { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true })!;
        // Closing input at once means any console read in the program sees end of input and does
        // not wait.
        p.StandardInput.Close();
        // Reading all output before WaitForExit keeps a full pipe from blocking both processes.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (output, p.ExitCode);
    }

    string Profile(string id, string items)
    {
        var path = Path.Combine(dir, "data", "profiles", id, "character.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Items sit in the second element of "data", which is why Read indexes [1].
        File.WriteAllText(path, """{"data":[{},{"Inventory":{"items":[""" + items + "]}}]}");
        return path;
    }

    static string[] Read(string path, string key) =>
        JsonNode.Parse(File.ReadAllText(path))!["data"]![1]!["Inventory"]!["items"]!.AsArray().Select(i => (string)i![key]).ToArray();

    [Fact]
    public void RenamesTheFirstCopyOfEachDuplicateAndRelinksTheChildrenBetween()
    {
        var one = Profile("one", """{"_id":"x1"},{"_id":"c1","parentId":"x1"},{"_id":"x1"},{"_id":"c2","parentId":"x1"}""");
        var two = Profile("two", """{"_id":"y"},{"_id":"y"},{"_id":"y"}""");
        // The "default" profile must stay byte-for-byte unchanged.
        var defaults = Profile("default", """{"_id":"d"},{"_id":"d"}""");
        var before = File.ReadAllBytes(defaults);
        // This profile has no character.json, and the run must still finish.
        Directory.CreateDirectory(Path.Combine(dir, "data", "profiles", "fresh"));

        var (output, code) = Run();

        var ids = Read(one, "_id");
        Assert.Matches("^duped[0-9]{9}$", ids[0]);
        Assert.Equal("x1", ids[2]);
        // c1 follows the renamed first x1, while c2, after the second x1, keeps "x1".
        Assert.Equal(new[] { null, ids[0], null, "x1" }, Read(one, "parentId"));
        var threes = Read(two, "_id");
        Assert.Matches("^duped", threes[0]);
        Assert.Matches("^duped", threes[1]);
        Assert.NotEqual(threes[0], threes[1]);
        Assert.Equal("y", threes[2]);
        Assert.Equal(before, File.ReadAllBytes(defaults));
        Assert.Contains("Found Duplication:x1", output);
        Assert.Contains("Fixing finished", output);
        Assert.Equal(0, code);
    }

    [Fact]
    public void OutsideAServerFolderSaysWhereToPutIt()
    {
        var (output, code) = Run();
        Assert.Contains("Put this file where you have server executable", output);
        Assert.Equal(0, code);
        // Only the two copied files remain, so nothing else is created.
        Assert.Equal(2, Directory.GetFileSystemEntries(dir).Length);
    }
}
