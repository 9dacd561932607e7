using System.Diagnostics;
using Cybevik.Core.Models;

namespace Cybevik.Core.Processing;

/// <summary>
/// Converts video files to H.264 and AAC in an MP4 or MKV container, one ffmpeg run a file.
/// </summary>
public sealed class VideoFileConvertService
{
    public async Task ConvertFilesAsync(
        IReadOnlyList<string> inputFiles,
        string outputDirectory,
        VideoConvertTarget target,
        IProgress<RipProgressReport>? progress)
    {
        if (inputFiles.Count == 0)
        {
            throw new ArgumentException("No files to convert.", nameof(inputFiles));
        }

        Directory.CreateDirectory(outputDirectory);
        var extension = target == VideoConvertTarget.Mp4 ? ".mp4" : ".mkv";
        var elapsed = Stopwatch.StartNew();
        for (var i = 0; i < inputFiles.Count; i++)
        {
            var input = Path.GetFullPath(inputFiles[i]);
            var name = Path.GetFileNameWithoutExtension(input);
            var output = Path.GetFullPath(Path.Combine(outputDirectory, name + extension));
            // An input that already has the target extension would otherwise be written over.
            if (string.Equals(output, input, StringComparison.OrdinalIgnoreCase))
            {
                output = Path.Combine(outputDirectory, $"{name} (converted){extension}");
            }

            progress?.Report(new RipProgressReport
            {
                Message = $"Converting {Path.GetFileName(input)} ({i + 1} of {inputFiles.Count})…",
                PercentComplete = i * 100 / inputFiles.Count,
                Elapsed = elapsed.Elapsed
            });

            await RunFfmpegAsync(["-i", input, "-c:v", "libx264", "-c:a", "aac", output], null).ConfigureAwait(false);

            progress?.Report(new RipProgressReport
            {
                Message = $"Converted {Path.GetFileName(output)}",
                PercentComplete = (i + 1) * 100 / inputFiles.Count,
                BytesProcessed = new FileInfo(output).Length,
                Elapsed = elapsed.Elapsed
            });
        }
    }

    /// <summary>
    /// Runs ffmpeg, overwriting its output and printing errors only; writeInput, when given, fills
    /// its standard input. A failed run throws with ffmpeg's last error line.
    /// </summary>
    public static async Task RunFfmpegAsync(IEnumerable<string> arguments, Func<Stream, Task>? writeInput)
    {
        var startInfo = new ProcessStartInfo(
            MediaUpscaleService.FindFfmpeg(),
            ["-hide_banner", "-nostdin", "-v", "error", "-y", .. arguments])
        {
            RedirectStandardError = true,
            RedirectStandardInput = writeInput is not null,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = Process.Start(startInfo)!;
        var errors = process.StandardError.ReadToEndAsync();
        if (writeInput is not null)
        {
            try
            {
                await writeInput(process.StandardInput.BaseStream).ConfigureAwait(false);
            }
            catch (IOException)
            {
                // ffmpeg stopped reading its input; its exit code and error line tell why.
            }
            finally
            {
                process.StandardInput.Close();
            }
        }

        await process.WaitForExitAsync().ConfigureAwait(false);
        var lastError = (await errors.ConfigureAwait(false))
            .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .LastOrDefault();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException(lastError ?? $"ffmpeg exited with code {process.ExitCode}.");
        }
    }
}
