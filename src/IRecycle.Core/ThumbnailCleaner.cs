using System.Diagnostics;

namespace IRecycle.Core;

public static class ThumbnailCleaner
{
    /// <summary>
    /// Deletes Windows' thumbnail and icon cache files and returns how many went and their bytes.
    /// Explorer holds those files open, so it is ended first and started again afterwards.
    /// </summary>
    public static (int files, long bytes) ClearNow()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Explorer");
        var explorers = Process.GetProcessesByName("explorer");
        foreach (var p in explorers)
        {
            try { p.Kill(); p.WaitForExit(5000); } catch { }
        }
        int files = 0;
        long bytes = 0;
        if (Directory.Exists(dir))
        {
            foreach (var f in Directory.EnumerateFiles(dir, "thumbcache_*.db").Concat(Directory.EnumerateFiles(dir, "iconcache_*.db")))
            {
                // A file still locked is skipped; the rest are cleared.
                try { var size = new FileInfo(f).Length; File.Delete(f); files++; bytes += size; } catch { }
            }
        }
        if (explorers.Length > 0) Process.Start("explorer.exe");
        return (files, bytes);
    }
}
