namespace Cybevik.Tests;

/// <summary>
/// Drive D: as the runner reads it off Windows: a folder named "D:\" in the working directory,
/// holding VIDEO_TS with a 4-second title set split over two VOBs, a 1-second title set and two
/// menu VOBs.
/// </summary>
public sealed class StandInDrive
{
    public const string Letter = "D";

    public StandInDrive()
    {
        // Full, so that ffmpeg does not read "D:" as a protocol.
        var videoTs = Path.GetFullPath(Path.Combine(Letter + ":\\", "VIDEO_TS"));
        if (Directory.Exists(Letter + ":\\"))
        {
            Directory.Delete(Letter + ":\\", recursive: true);
        }

        Directory.CreateDirectory(videoTs);
        string[] vob = ["-c:v", "mpeg2video", "-c:a", "mp2", "-f", "vob"];
        var feature = Path.Combine(videoTs, "feature.tmp");
        Media.MakeClip(feature, 4, vob);
        // A title set is one stream cut into VOBs at sector boundaries.
        var bytes = File.ReadAllBytes(feature);
        var cut = bytes.Length / 2 / 2048 * 2048;
        File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_1.VOB"), bytes[..cut]);
        File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_2.VOB"), bytes[cut..]);
        File.Delete(feature);
        Media.MakeClip(Path.Combine(videoTs, "VTS_02_1.VOB"), 1, vob);
        File.WriteAllBytes(Path.Combine(videoTs, "VIDEO_TS.VOB"), Enumerable.Repeat((byte)1, 6000).ToArray());
        File.WriteAllBytes(Path.Combine(videoTs, "VTS_01_0.VOB"), Enumerable.Repeat((byte)2, 4096).ToArray());
        VideoTs = videoTs;
    }

    public string VideoTs { get; }
}

[CollectionDefinition(Name)]
public sealed class StandInDriveCollection : ICollectionFixture<StandInDrive>
{
    public const string Name = "Stand-in drive";
}
