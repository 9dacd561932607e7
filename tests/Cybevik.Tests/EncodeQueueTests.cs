/*
 * Tests cover EncodeQueue, a list of file and format pairs kept in a file that TakeAll drains.
 * They also check that DiscExtractRunner adds its ripped feature to that queue when a shell
 * extraction asks for an MP4 encode.
 */
using Cybevik.App.Services;
using Cybevik.Core.Models;

namespace Cybevik.Tests;

/// <summary>
/// Every test that touches the queue file, which lies under the user's local application data.
/// </summary>
[Collection(StandInDriveCollection.Name)]
public class EncodeQueueTests
{
    /// <summary>
    /// Draining the queue here starts each test empty, whatever an earlier test or run left in the
    /// file.
    /// </summary>
    public EncodeQueueTests() => EncodeQueue.TakeAll();

    [Fact]
    public void GivesBackWhatWasQueuedOnce()
    {
        EncodeQueue.Enqueue("/videos/a.mkv", EncodeTargetFormat.Mp4);
        EncodeQueue.Enqueue("/videos/b c.mkv", EncodeTargetFormat.Mp4);

        // Entries come back in the order they were queued, with spaces in paths kept. The second
        // TakeAll is empty, so taking also clears the queue.
        Assert.Equal([("/videos/a.mkv", EncodeTargetFormat.Mp4), ("/videos/b c.mkv", EncodeTargetFormat.Mp4)], EncodeQueue.TakeAll());
        Assert.Empty(EncodeQueue.TakeAll());
    }

    [Fact]
    public async Task ShellExtractWithMp4QueuesFeature()
    {
        var reports = new List<RipProgressReport>();
        var runner = new DiscExtractRunner();
        var options = new ExtractDiscOptions
        {
            ShellFastPath = true,
            EncodeAfterRip = true,
            PostRipEncode = EncodeTargetFormat.Mp4
        };

        var output = Directory.CreateTempSubdirectory("cybevik-queue-").FullName;

        await runner.RunAsync(StandInDrive.Letter, output, options, new SynchronousProgress<RipProgressReport>(reports.Add));

        // With ShellFastPath and EncodeAfterRip set, the runner queues the Feature.mkv in its
        // result folder for MP4. Its last report mentions the queueing.
        Assert.Equal([(Path.Combine(runner.ResultFolder!, "Feature.mkv"), EncodeTargetFormat.Mp4)], EncodeQueue.TakeAll());
        Assert.Contains("queued", reports[^1].Message);
        Directory.Delete(output, recursive: true);
    }
}
