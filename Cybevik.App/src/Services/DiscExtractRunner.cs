/*
 * Reads a DVD's VIDEO_TS folder and writes its output into a new folder under the output root. The
 * output is either a raw copy of the folder, a copy of the menu VOBs, or one MKV per chosen title
 * set. Each MKV is made by piping that set's VOBs, in name order, into ffmpeg's stdin and remuxing
 * them by stream copy. All reading goes through ReadTolerantAsync, which advances the shared byte
 * counters and reports only when the whole percent changes. The counters, stopwatch and progress
 * sink are instance fields that RunAsync resets at the start of each run.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Cybevik.Core.Models;
using Cybevik.Core.Processing;

namespace Cybevik.App.Services;

/// <summary>
/// Extracts a DVD-Video disc from {letter}:\VIDEO_TS into a new folder, named after the disc's
/// volume label, under the output root.
/// </summary>
public sealed class DiscExtractRunner
{
    // 32 DVD sectors: the unit that is read, and that becomes zeros when it cannot be read.
    private const int BlockSize = 32 * 2048;

    private readonly Stopwatch _elapsed = new();
    private IProgress<RipProgressReport>? _progress;
    private long _bytesRead;
    /// <summary>
    /// Denominator of the percent. The MKV path sets it to the chosen sets' VOB bytes, and
    /// CopyAsync sets it to the bytes of the files it copies.
    /// </summary>
    private long _totalBytes;
    /// <summary>
    /// Starts at -1, so the first block always produces a report, even at 0%.
    /// </summary>
    private int _lastPercent;

    /// <summary>
    /// Set before any copying or muxing starts, so it names the created folder even when a later
    /// step throws.
    /// </summary>
    public string? ResultFolder { get; private set; }

    public async Task RunAsync(
        string driveLetter,
        string outputRoot,
        ExtractDiscOptions options,
        IProgress<RipProgressReport>? progress)
    {
        var drive = $"{driveLetter}:\\";
        var videoTs = Path.Combine(drive, "VIDEO_TS");
        if (!Directory.Exists(videoTs))
        {
            throw new DirectoryNotFoundException($"No VIDEO_TS folder on {drive} — insert a DVD-Video disc.");
        }

        // Case-insensitive matching and sorting put VTS_01_1.VOB before VTS_01_2.VOB, which is the
        // order the set's parts are piped in.
        var vobs = Directory
            .GetFiles(videoTs, "*.vob", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // VTS_nn_1.VOB to VTS_nn_9.VOB hold title set nn; VIDEO_TS.VOB and VTS_nn_0.VOB the menus.
        bool IsTitleVob(string vob) => Regex.IsMatch(Path.GetFileName(vob), @"^VTS_\d\d_[1-9]\.VOB$", RegexOptions.IgnoreCase);
        // The key is the first six characters of the name, so VTS_03_1.VOB and VTS_03_2.VOB both
        // group under VTS_03.
        var titleSets = vobs.Where(IsTitleVob).GroupBy(vob => Path.GetFileName(vob)[..6].ToUpperInvariant()).ToList();
        // This is the set with the most bytes. It is null when the disc has no title VOBs, and
        // only the Auto scope turns that into an error.
        var feature = titleSets.MaxBy(set => set.Sum(vob => new FileInfo(vob).Length));

        _progress = progress;
        _bytesRead = 0;
        _lastPercent = -1;
        _elapsed.Restart();
        ResultFolder = CreateResultFolder(outputRoot, new DriveInfo(drive).VolumeLabel);

        if (options.ContainerFormat == DvdContainerFormat.VideoTs)
        {
            // Copies every file in VIDEO_TS, not only the VOBs, into ResultFolder\VIDEO_TS. Scope
            // and encode options are ignored on this path.
            await CopyAsync(Directory.GetFiles(videoTs), Path.Combine(ResultFolder, "VIDEO_TS")).ConfigureAwait(false);
            return;
        }

        if (options.ExtractScope == DvdExtractScope.Menus)
        {
            // Menu VOBs (VIDEO_TS.VOB and VTS_nn_0.VOB) are copied unchanged straight into the
            // result folder.
            await CopyAsync([.. vobs.Where(vob => !IsTitleVob(vob))], ResultFolder).ConfigureAwait(false);
            return;
        }

        // Auto yields one set or throws. Clips drops the feature, which leaves nothing on a disc
        // with a single title set. All, and any other value, takes every set.
        List<IGrouping<string, string>> sets = options.ExtractScope switch
        {
            DvdExtractScope.Auto => [feature ?? throw new InvalidOperationException($"No title VOBs in {videoTs}.")],
            DvdExtractScope.Clips => [.. titleSets.Where(set => set != feature)],
            _ => titleSets
        };
        _totalBytes = sets.Sum(set => set.Sum(vob => new FileInfo(vob).Length));
        foreach (var set in sets)
        {
            // Auto always writes Feature.mkv. Other scopes name each file after its set key, for
            // example VTS_02.mkv.
            var mkv = Path.Combine(ResultFolder, options.ExtractScope == DvdExtractScope.Auto ? "Feature.mkv" : $"{set.Key}.mkv");
            // +genpts gives the DVD's packets the timestamps that the MKV muxer requires.
            await VideoFileConvertService.RunFfmpegAsync(
                ["-fflags", "+genpts", "-f", "mpeg", "-i", "pipe:0", "-map", "0:v?", "-map", "0:a?", "-c", "copy", mkv],
                async input =>
                {
                    // Writing the set's VOBs back to back lets ffmpeg read them from pipe:0 as one
                    // MPEG stream. The map options take the video and audio streams when present,
                    // and -c copy remuxes them without re-encoding.
                    foreach (var vob in set)
                    {
                        await ReadTolerantAsync(vob, input).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
            // Each MKV is queued right after it is written, so a failure on a later set leaves the
            // earlier entries in the queue.
            if (options.EncodeAfterRip)
            {
                EncodeQueue.Enqueue(mkv, options.PostRipEncode);
            }
        }

        // The 100% notice is sent only when at least one MKV was made. For example, Clips on a
        // single-set disc makes none, so it sends no notice.
        if (options.EncodeAfterRip && sets.Count > 0)
        {
            Report($"{options.PostRipEncode.ToString().ToUpperInvariant()} encode queued — it starts the next time Cybevik opens.", 100);
        }
    }

    private static string CreateResultFolder(string outputRoot, string volumeLabel)
    {
        // Keeps letters, digits, space, underscore and hyphen. A label of MY:DISC gives MYDISC,
        // and an empty or all-symbol label falls back to DVD.
        var name = new string(volumeLabel.Where(c => char.IsLetterOrDigit(c) || c is ' ' or '_' or '-').ToArray()).Trim();
        name = name.Length > 0 ? name : "DVD";
        var folder = Path.Combine(outputRoot, name);
        // Appends (2), (3) and so on until the name is free. If DVD and DVD (2) both exist, the
        // result is DVD (3).
        for (var copy = 2; Directory.Exists(folder); copy++)
        {
            folder = Path.Combine(outputRoot, $"{name} ({copy})");
        }

        return Directory.CreateDirectory(folder).FullName;
    }

    private async Task CopyAsync(IReadOnlyList<string> files, string targetFolder)
    {
        Directory.CreateDirectory(targetFolder);
        // Replaces any earlier total, so the percent counts only the files copied here.
        _totalBytes = files.Sum(file => new FileInfo(file).Length);
        foreach (var file in files)
        {
            // Each file keeps its name in the target folder, and File.Create overwrites any file
            // already there.
            await using var copy = File.Create(Path.Combine(targetFolder, Path.GetFileName(file)));
            await ReadTolerantAsync(file, copy).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Copies a file from the disc to the destination block by block; a block that cannot be read
    /// becomes zeros and reading goes on.
    /// </summary>
    private async Task ReadTolerantAsync(string file, Stream destination)
    {
        // A buffer size of 0 turns off FileStream's own buffering. Each read then asks the disc
        // for exactly one block, so a failed read affects only that block.
        await using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 0);
        var buffer = new byte[BlockSize];
        for (long position = 0; position < source.Length; position += BlockSize)
        {
            // The last block is shorter. A 100,000-byte file is read as 65,536 bytes and then
            // 34,464 bytes.
            var count = (int)Math.Min(BlockSize, source.Length - position);
            try
            {
                // The position is set for every block, so a read that failed partway cannot shift
                // the offset of the next block.
                source.Position = position;
                await source.ReadExactlyAsync(buffer.AsMemory(0, count)).ConfigureAwait(false);
            }
            catch (IOException)
            {
                // Only the failed block's range is zeroed and written, which keeps the output the
                // same length as the source.
                Array.Clear(buffer, 0, count);
            }

            await destination.WriteAsync(buffer.AsMemory(0, count)).ConfigureAwait(false);
            _bytesRead += count;
            // Percent across the whole run, using integer division. For example, 32,768,000 of
            // 65,536,000 bytes gives 50.
            var percent = (int)(_bytesRead * 100 / _totalBytes);
            if (percent != _lastPercent)
            {
                _lastPercent = percent;
                Report($"Reading {Path.GetFileName(file)}…", percent);
            }
        }
    }

    private void Report(string message, int percent) => _progress?.Report(new RipProgressReport
    {
        Message = message,
        PercentComplete = percent,
        BytesProcessed = _bytesRead,
        Elapsed = _elapsed.Elapsed
    });
}
