using System.Diagnostics;

namespace IRecycle.Core;

public static class VeraCrypt
{
    private const string DownloadUrl = "https://www.veracrypt.fr/en/Downloads.html";
    private static string ExePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VeraCrypt", "VeraCrypt.exe");

    public static bool IsInstalled() => File.Exists(ExePath);

    /// <summary>
    /// False when VeraCrypt is missing or fails to start.
    /// </summary>
    public static bool Launch()
    {
        if (!IsInstalled()) return false;
        try { Process.Start(new ProcessStartInfo(ExePath) { UseShellExecute = true }); return true; }
        catch { return false; }
    }

    /// <summary>
    /// Opens the page in the browser through the shell. It never throws, since the view model's
    /// command does not catch.
    /// </summary>
    public static void OpenDownloadPage()
    {
        try { Process.Start(new ProcessStartInfo(DownloadUrl) { UseShellExecute = true }); }
        catch { }
    }
}
