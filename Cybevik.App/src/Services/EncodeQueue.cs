using Cybevik.Core.Models;

namespace Cybevik.App.Services;

/// <summary>
/// Encodes waiting for the next start of Cybevik, one "format&lt;tab&gt;file" line each in a text file.
/// </summary>
public static class EncodeQueue
{
    private static readonly string QueuePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Cybevik", "encode-queue.txt");

    public static void Enqueue(string file, EncodeTargetFormat format)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(QueuePath)!);
        File.AppendAllLines(QueuePath, [$"{format}\t{file}"]);
    }

    /// <summary>
    /// Everything queued, which leaves the queue empty.
    /// </summary>
    public static IReadOnlyList<(string File, EncodeTargetFormat Format)> TakeAll()
    {
        if (!File.Exists(QueuePath))
        {
            return [];
        }

        var lines = File.ReadAllLines(QueuePath);
        File.Delete(QueuePath);
        return lines
            .Select(line => line.Split('\t', 2))
            .Select(parts => (parts[1], Enum.Parse<EncodeTargetFormat>(parts[0])))
            .ToList();
    }
}
