using System.Text.Json;

namespace IRecycle.Core;

/// <summary>
/// The app's own shred and Deep Clean settings, kept as JSON in
/// &lt;ApplicationData&gt;/IRecycle/settings.json.
/// </summary>
public sealed class AppSettings
{
    public int OverwritePasses { get; set; } = 1;
    public int KeyOverwritePasses { get; set; } = 3;
    public bool PurgeShadowCopies { get; set; }
    public bool CleanAppTraces { get; set; } = true;

    // DoNotVerify keeps the path whole where the folder does not exist yet; Save creates it.
    private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "IRecycle", "settings.json");

    public static AppSettings Load()
    {
        // A missing or unreadable file gives the defaults, so the window always opens.
        try { return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new(); }
        catch { return new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
    }

    public WipeOptions ToWipeOptions() => new() { OverwritePasses = OverwritePasses, KeyOverwritePasses = KeyOverwritePasses };
}
