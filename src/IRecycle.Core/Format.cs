using System.Globalization;

namespace IRecycle.Core;

public static class Format
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB"];

    /// <summary>
    /// "0 B", "1.5 KB", "3.2 GB": steps of 1024, at most one decimal, the same on every culture.
    /// </summary>
    public static string Size(long bytes)
    {
        double value = bytes;
        var unit = 0;
        // The rounded value is compared so that 1023.96 KB shows as "1 MB", not "1024 KB".
        while (unit < Units.Length - 1 && Math.Round(value, 1) >= 1024) { value /= 1024; unit++; }
        return value.ToString("0.#", CultureInfo.InvariantCulture) + " " + Units[unit];
    }
}
