/*
 * Runs Format.Size under de-DE and restores the thread's culture afterwards. The 1024*1024-1 case
 * checks the rounding rule: 1023.999 KB rounds to 1024.0, so it steps to 0.99999 MB, which "0.#"
 * prints as "1".
 */
using IRecycle.Core;

namespace IRecycle.Core.Tests;

public class FormatTests
{
    [Theory]
    [InlineData(0, "0 B")]
    [InlineData(1023, "1023 B")]
    [InlineData(1024, "1 KB")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(1024 * 1024 - 1, "1 MB")]
    [InlineData(20L * 1024 * 1024, "20 MB")]
    [InlineData(3435973837L, "3.2 GB")]
    public void Size_steps_by_1024_with_one_decimal(long bytes, string expected)
    {
        var culture = Thread.CurrentThread.CurrentCulture;
        // A culture with a decimal comma must not change the text.
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try { Assert.Equal(expected, Format.Size(bytes)); }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }
}
