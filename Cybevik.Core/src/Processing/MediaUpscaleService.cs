namespace Cybevik.Core.Processing;

public static class MediaUpscaleService
{
    private static string? _ffmpegPath;

    /// <summary>
    /// ffmpeg beside the program, else the first one on PATH; the path found is kept for later calls.
    /// </summary>
    public static string FindFfmpeg()
    {
        if (_ffmpegPath is not null)
        {
            return _ffmpegPath;
        }

        var fileName = OperatingSystem.IsWindows() ? "ffmpeg.exe" : "ffmpeg";
        var folders = (Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Prepend(AppContext.BaseDirectory);
        foreach (var folder in folders)
        {
            var candidate = Path.Combine(folder.Trim('"'), fileName);
            if (File.Exists(candidate))
            {
                return _ffmpegPath = candidate;
            }
        }

        throw new FileNotFoundException("ffmpeg was not found beside Cybevik or on PATH.", fileName);
    }
}
