namespace Cybevik.Core;

/// <summary>
/// Turns user-supplied paths into full paths, refusing those that do not exist.
/// </summary>
public static class PathValidation
{
    public static string RequireExistingDirectory(string path, string paramName)
    {
        var fullPath = Path.GetFullPath(path);
        return Directory.Exists(fullPath)
            ? fullPath
            : throw new ArgumentException($"Folder not found: {fullPath}", paramName);
    }

    public static string RequireExistingFile(string path, string paramName)
    {
        var fullPath = Path.GetFullPath(path);
        return File.Exists(fullPath)
            ? fullPath
            : throw new ArgumentException($"File not found: {fullPath}", paramName);
    }
}
