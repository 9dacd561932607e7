/*
 * Extracts every directory and file of an ISO image into a local folder with DiscUtils' CDReader.
 * All directories are created first, so each file's parent exists when the file is written. Files
 * are then copied one at a time, with one progress message per file.
 */
using DiscUtils.Iso9660;

namespace Cybevik.Core.Iso;

/// <summary>
/// Reads ISO 9660 images, preferring the Joliet names where the image has them.
/// </summary>
public sealed class IsoImageService
{
    public void ExtractAll(string isoPath, string destinationDirectory, IProgress<string>? progress)
    {
        using var isoStream = File.OpenRead(isoPath);
        using var reader = new CDReader(isoStream, joliet: true);
        foreach (var directory in reader.GetDirectories("", "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(ToLocalPath(destinationDirectory, directory));
        }

        foreach (var file in reader.GetFiles("", "*", SearchOption.AllDirectories))
        {
            progress?.Report($"Extracting {file}…");
            using var source = reader.OpenFile(file, FileMode.Open);
            // File.Create overwrites any file of the same name already in the destination.
            using var target = File.Create(ToLocalPath(destinationDirectory, file));
            source.CopyTo(target);
        }
    }

    // Image paths use backslashes whatever the platform.
    private static string ToLocalPath(string root, string imagePath) =>
        Path.Combine(root, imagePath.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
}
