namespace Cybevik.App.Services;

/// <summary>
/// Allows one disc extraction at a time across every Cybevik process, through a named mutex.
/// </summary>
public static class DiscExtractSession
{
    private static Mutex? _mutex;

    public static bool TryBegin()
    {
        var mutex = new Mutex(false, @"Local\Cybevik.DiscExtract");
        if (!mutex.WaitOne(0))
        {
            mutex.Dispose();
            return false;
        }

        _mutex = mutex;
        return true;
    }

    /// <summary>
    /// Called on the thread that began the session, since a mutex belongs to its thread.
    /// </summary>
    public static void End()
    {
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();
        _mutex = null;
    }
}
