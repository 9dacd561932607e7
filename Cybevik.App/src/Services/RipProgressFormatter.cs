/*
 * Turns a RipProgressReport's elapsed time and byte count into the short status text a progress
 * window shows.
 */
using Cybevik.Core.Models;

namespace Cybevik.App.Services;

public static class RipProgressFormatter
{
    /// <summary>
    /// "m:ss", or "h:mm:ss" from one hour on.
    /// </summary>
    public static string FormatDuration(TimeSpan duration) => duration.TotalHours >= 1
        ? $"{(int)duration.TotalHours}:{duration.Minutes:00}:{duration.Seconds:00}"
        : $"{duration.Minutes}:{duration.Seconds:00}";

    /// <summary>
    /// The size is added only once bytes are counted. It is shown in units of 1,048,576 bytes to
    /// one decimal, so 5,242,880 bytes shows as 5.0 MB.
    /// </summary>
    public static string FormatStatusLine(RipProgressReport report) => report.BytesProcessed > 0
        ? $"Elapsed {FormatDuration(report.Elapsed)} · {report.BytesProcessed / 1048576.0:0.0} MB"
        : $"Elapsed {FormatDuration(report.Elapsed)}";
}
