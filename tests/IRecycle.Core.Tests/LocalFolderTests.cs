/*
 * Points the per-user folders at a fresh temp tree for each test. The tests then check that
 * AppSettings round-trips and falls back to its defaults, and that ThumbnailCleaner.ClearNow
 * deletes only the thumbcache_ and iconcache_ files and totals their sizes. The XDG variables are
 * what .NET reads for ApplicationData and LocalApplicationData on Linux.
 */
using IRecycle.Core;

namespace IRecycle.Core.Tests;

// These tests point ApplicationData and LocalApplicationData at a temp folder through environment
// variables, so they share one class and never run in parallel.
public sealed class LocalFolderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("irecycle").FullName;
    /// <summary>
    /// The earlier values are kept for Dispose to restore; restoring a null removes the variable.
    /// </summary>
    private readonly string? _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string? _data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public LocalFolderTests()
    {
        // The config folder is not created here, so the first Load meets a missing file and Save
        // has to create IRecycle itself.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_root, "data")).FullName);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
        Directory.Delete(_root, true);
    }

    [Fact]
    public void Settings_are_saved_and_loaded_back()
    {
        // Load on a missing file gives the defaults that the test then changes.
        var saved = AppSettings.Load();
        saved.OverwritePasses = 7;
        saved.KeyOverwritePasses = 12;
        saved.PurgeShadowCopies = true;
        saved.CleanAppTraces = false;
        saved.Save();

        var loaded = AppSettings.Load();
        Assert.True(loaded.PurgeShadowCopies);
        Assert.False(loaded.CleanAppTraces);
        var wipe = loaded.ToWipeOptions();
        // The pass counts are checked through ToWipeOptions, which also covers the copy into what
        // goes to the service.
        Assert.Equal((7, 12), (wipe.OverwritePasses, wipe.KeyOverwritePasses));
    }

    [Fact]
    public void Settings_load_defaults_from_a_missing_or_corrupt_file()
    {
        var missing = AppSettings.Load();
        // The same path that AppSettings builds from ApplicationData, under the redirected config
        // folder.
        var file = Path.Combine(_root, "config", "IRecycle", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // Invalid JSON makes the deserializer throw, and Load turns that into the defaults.
        File.WriteAllText(file, "{ not json");
        var corrupt = AppSettings.Load();

        foreach (var s in new[] { missing, corrupt })
            Assert.Equal((1, 3, false, true), (s.OverwritePasses, s.KeyOverwritePasses, s.PurgeShadowCopies, s.CleanAppTraces));
    }

    [Fact]
    public void ClearNow_deletes_and_counts_the_cache_files_only()
    {
        var dir = Directory.CreateDirectory(Path.Combine(_root, "data", "Microsoft", "Windows", "Explorer")).FullName;
        File.WriteAllBytes(Path.Combine(dir, "thumbcache_256.db"), new byte[100]);
        File.WriteAllBytes(Path.Combine(dir, "iconcache_32.db"), new byte[20]);
        File.WriteAllBytes(Path.Combine(dir, "other.db"), new byte[5]);

        // The 100 and 20 bytes of the two cache files; other.db matches neither pattern, so it is
        // not counted and stays behind.
        Assert.Equal((2, 120L), ThumbnailCleaner.ClearNow());
        Assert.Equal(["other.db"], Directory.GetFiles(dir).Select(Path.GetFileName));
    }
}
