using System.Diagnostics;
using System.Globalization;

namespace Cybevik.Tests;

/// <summary>
/// Runs ffmpeg and ffprobe from PATH to make test clips and to read results back.
/// </summary>
internal static class Media
{
    public static string Run(string program, params string[] arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, errors);
        return output.Result;
    }

    /// <summary>A test pattern with a tone; extra arguments choose codecs and format.</summary>
    public static void MakeClip(string path, int seconds, params string[] outputOptions) => Run(
        "ffmpeg",
        ["-v", "error", "-y", "-f", "lavfi", "-i", $"testsrc=duration={seconds}:size=160x120:rate=25",
         "-f", "lavfi", "-i", $"sine=duration={seconds}", .. outputOptions, path]);

    /// <summary>"codec_name=…" lines, one a stream, and a "duration=…" line.</summary>
    public static string Probe(string file) =>
        Run("ffprobe", "-v", "error", "-show_entries", "stream=codec_name:format=duration", "-of", "default=nw=1", file);

    public static double Duration(string file) => double.Parse(
        Probe(file).Split('\n').Single(line => line.StartsWith("duration=", StringComparison.Ordinal))[9..],
        CultureInfo.InvariantCulture);
}
