/*
 * Tests drive VideoFileConvertService end to end on real ffmpeg clips made in a temporary folder,
 * which each test instance creates and Dispose deletes. They also check the text that
 * RipProgressFormatter builds and that MediaUpscaleService finds ffmpeg on PATH. Progress is
 * collected through SynchronousProgress, so the report list is complete once the awaited
 * conversion returns.
 */
using Cybevik.App.Services;
using Cybevik.Core.Models;
using Cybevik.Core.Processing;

namespace Cybevik.Tests;

public class ConvertTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own empty folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("cybevik-convert-").FullName;

    [Fact]
    public async Task ConvertsEachFileToH264AndAacMp4BesideTheFirst()
    {
        // two.mp4 is already an MP4: its output must not be written over it.
        string[] inputs = [Path.Combine(_folder, "one.avi"), Path.Combine(_folder, "two.mp4")];
        Media.MakeClip(inputs[0], 2);
        Media.MakeClip(inputs[1], 3, "-c:v", "mpeg4");
        var reports = new List<RipProgressReport>();

        await new VideoFileConvertService().ConvertFilesAsync(
            inputs, _folder, VideoConvertTarget.Mp4, new SynchronousProgress<RipProgressReport>(reports.Add));

        // one.avi becomes one.mp4. two.mp4 would land on its own input, so the expected output
        // takes the " (converted)" suffix instead.
        foreach (var (name, seconds) in new[] { ("one.mp4", 2), ("two (converted).mp4", 3) })
        {
            var probe = Media.Probe(Path.Combine(_folder, name));
            Assert.Contains("codec_name=h264", probe);
            Assert.Contains("codec_name=aac", probe);
            // The tolerance is 0.2 s either way, so the 2-second clip passes anywhere from 1.8 to
            // 2.2 s.
            Assert.InRange(Media.Duration(Path.Combine(_folder, name)), seconds - 0.2, seconds + 0.2);
        }

        // The input still probes as mpeg4, which shows that its converted copy did not replace it.
        Assert.Contains("codec_name=mpeg4", Media.Probe(inputs[1]));
        // Each file gives one "Converted" report: after 1 of 2 files that is 50, and after 2 of 2
        // it is 100.
        Assert.Equal([50, 100], reports.Where(r => r.Message.StartsWith("Converted")).Select(r => r.PercentComplete));
    }

    [Fact]
    public async Task ConvertThrowsFfmpegsErrorAndRefusesNoFiles()
    {
        var notVideo = Path.Combine(_folder, "notes.txt");
        File.WriteAllText(notVideo, "not a video");
        var converter = new VideoFileConvertService();

        // A text file makes ffmpeg fail, and ffmpeg's own error text must reach the exception
        // message. A null progress is accepted.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(
            () => converter.ConvertFilesAsync([notVideo], _folder, VideoConvertTarget.Mkv, null));
        Assert.Contains("Invalid data found when processing input", error.Message);

        // An empty input list is refused with an argument error.
        await Assert.ThrowsAsync<ArgumentException>(
            () => converter.ConvertFilesAsync([], _folder, VideoConvertTarget.Mp4, null));
    }

    [Fact]
    public void FormatsDurationsAndStatusLines()
    {
        // 245 s is 4 min 5 s. Under an hour no hours field appears and minutes are not padded.
        Assert.Equal("4:05", RipProgressFormatter.FormatDuration(TimeSpan.FromSeconds(245)));
        // From one hour up, hours lead and minutes and seconds take two digits.
        Assert.Equal("1:02:03", RipProgressFormatter.FormatDuration(new TimeSpan(1, 2, 3)));
        // With no bytes processed, only the elapsed time is shown.
        Assert.Equal("Elapsed 0:07", RipProgressFormatter.FormatStatusLine(new RipProgressReport { Elapsed = TimeSpan.FromSeconds(7) }));
        // 3 << 20 is 3 × 1,048,576 bytes, shown as 3.0 MB after a middle dot.
        Assert.Equal(
            "Elapsed 0:07 · 3.0 MB",
            RipProgressFormatter.FormatStatusLine(new RipProgressReport { Elapsed = TimeSpan.FromSeconds(7), BytesProcessed = 3 << 20 }));
    }

    [Fact]
    public void FindsFfmpegOnPath()
    {
        // The shell's "command -v" gives the path that ffmpeg resolves to on PATH, and FindFfmpeg
        // must return the same path.
        Assert.Equal(Media.Run("sh", "-c", "command -v ffmpeg").Trim(), MediaUpscaleService.FindFfmpeg());
    }

    public void Dispose() => Directory.Delete(_folder, recursive: true);
}

/// <summary>Reports on the calling thread, so every report has arrived when the call returns.</summary>
internal sealed class SynchronousProgress<T>(Action<T> report) : IProgress<T>
{
    public void Report(T value) => report(value);
}
