using System.Text.RegularExpressions;

namespace Cybevik.App.Services;

/// <summary>
/// The drive a disc is read from and the folder its output goes under.
/// </summary>
public static class ExtractDestination
{
    /// <summary>
    /// "d", "D:" and "D:\" all give "D".
    /// </summary>
    public static string NormalizeDrivePath(string text)
    {
        var match = Regex.Match(text.Trim(), @"^([A-Za-z]):?\\?$");
        return match.Success
            ? match.Groups[1].Value.ToUpperInvariant()
            : throw new ArgumentException($"\"{text}\" is not a drive. Give a drive letter such as D:", nameof(text));
    }

    public static string ResolveRoot(ExtractDestinationKind kind, string? browsedPath = null) => kind switch
    {
        ExtractDestinationKind.Videos => Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
        ExtractDestinationKind.Downloads => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"),
        _ => browsedPath ?? throw new ArgumentException("Choose a folder to extract to.", nameof(browsedPath))
    };
}
