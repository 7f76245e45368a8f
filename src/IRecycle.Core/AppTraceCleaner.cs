namespace IRecycle.Core;

public static class AppTraceCleaner
{
    /// <summary>
    /// The folders where Windows keeps traces of opened or deleted files: Prefetch and this user's
    /// Recent items (the jump lists live under it). They are resolved here, for the user running
    /// the app, since the service that clears them runs under another account.
    /// </summary>
    public static IEnumerable<string> SystemTargetDirs()
    {
        yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Prefetch");
        yield return Environment.GetFolderPath(Environment.SpecialFolder.Recent);
    }
}
