/*
 * Writes a folder or an .iso file to a recordable disc through IMAPI2 COM objects and reports
 * coarse progress along the way. BurnAsync checks its arguments and runs BurnInternal on a
 * thread-pool thread. BurnInternal first settles on a content folder, unpacking an ISO into a
 * fresh temp folder when needed. It then builds a file system image from that folder and hands the
 * image stream to a data writer bound to the initialized recorder. Failures and cancellation
 * report an error before rethrowing, and the temp folder is removed on every exit path.
 */
using Cybevik.Burn.Interop;
using Cybevik.Core.Iso;
using Cybevik.Core.Models;
using Cybevik.Core;

namespace Cybevik.Burn.Burning;

/// <summary>
/// Burns an ISO image or folder to optical media using IMAPI2.
/// </summary>
public sealed class DiscBurnService
{
    /// <summary>
    /// This service is used only to unpack an ISO source into a temp folder before the disc image
    /// is built.
    /// </summary>
    private readonly IsoImageService _isoService = new();

    /// <summary>
    /// Validation runs on the caller's thread, so bad arguments throw before any work is queued,
    /// and a token that is already cancelled stops Task.Run from starting the burn.
    /// </summary>
    public async Task BurnAsync(
        string sourcePath,
        string recorderId,
        string? volumeLabel,
        bool verifyAfterBurn,
        IProgress<BurnProgressReport>? progress,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(sourcePath))
        {
            throw new ArgumentException("Source is required.", nameof(sourcePath));
        }

        if (string.IsNullOrWhiteSpace(recorderId))
        {
            throw new ArgumentException("A recorder must be selected.", nameof(recorderId));
        }

        // The path is resolved here, so a relative path is fixed against the caller's current
        // directory before work moves to another thread.
        var fullSource = Path.GetFullPath(sourcePath);

        await Task.Run(() => BurnInternal(
                fullSource,
                recorderId,
                volumeLabel,
                verifyAfterBurn,
                progress,
                cancellationToken),
            cancellationToken).ConfigureAwait(false);
    }

    private void BurnInternal(
        string sourcePath,
        string recorderId,
        string? volumeLabel,
        bool verifyAfterBurn,
        IProgress<BurnProgressReport>? progress,
        CancellationToken cancellationToken)
    {
        // These flags tell the finally block whether there is a temp folder to delete. They are
        // set before extraction, so a failed extraction still gets cleaned up.
        string? extractedRoot = null;
        var isIsoSource = false;

        try
        {
            Report(progress, "Preparing burn image…", 5);

            string contentRoot;
            // A folder is burned in place, and its name is the default label: "C:\Photos\Trip"
            // gives "Trip", which becomes "TRIP" after sanitizing.
            if (Directory.Exists(sourcePath))
            {
                contentRoot = PathValidation.RequireExistingDirectory(sourcePath, "path");
                volumeLabel = string.IsNullOrWhiteSpace(volumeLabel) ? new DirectoryInfo(contentRoot).Name : volumeLabel;
            }
            else
            {
                sourcePath = PathValidation.RequireExistingFile(sourcePath, "path");
                // The extension check ignores case, so ".ISO" is accepted, and any other file type
                // is rejected.
                if (!sourcePath.EndsWith(".iso", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Burn source must be a folder or .iso file.");
                }

                // The GUID in "N" format gives each burn its own folder under the temp directory.
                extractedRoot = Path.Combine(Path.GetTempPath(), "Cybevik", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(extractedRoot);
                isIsoSource = true;

                // Every extraction message is reported at a fixed 15 percent.
                _isoService.ExtractAll(sourcePath, extractedRoot, new Progress<string>(m => Report(progress, m, 15)));
                contentRoot = extractedRoot;
                volumeLabel = string.IsNullOrWhiteSpace(volumeLabel) ? Path.GetFileNameWithoutExtension(sourcePath) : volumeLabel;
            }

            // Cancellation is checked only between stages, and the token is not consulted once
            // writing starts.
            cancellationToken.ThrowIfCancellationRequested();

            dynamic recorder = ImapiCom.Create("IMAPI2.MsftDiscRecorder2");
            // The recorder must be initialized with the drive id before it is attached to the
            // writer.
            recorder.InitializeDiscRecorder(recorderId);

            Report(progress, "Building file system image…", 35);

            dynamic fsImage = ImapiCom.Create("IMAPI2FS.MsftFileSystemImage");
            fsImage.FileSystemsToCreate = 3; // ISO9660 + Joliet
            fsImage.VolumeName = SanitizeVolumeLabel(volumeLabel ?? "CYBEVIK");

            dynamic root = fsImage.Root;
            // Passing false adds the folder's contents at the disc root rather than the folder
            // itself.
            root.AddTree(contentRoot, false);

            cancellationToken.ThrowIfCancellationRequested();

            Report(progress, "Writing to disc…", 55);

            dynamic writer = ImapiCom.Create("IMAPI2.MsftDiscFormat2Data");
            writer.Recorder = recorder;
            writer.ClientName = "Cybevik";
            // Closing the media finalizes the disc, so no later session can be appended.
            writer.ForceMediaToBeClosed = true;

            // The support check comes before the image is created, so an unsuitable drive fails
            // early.
            if (!writer.IsRecorderSupported(recorder))
            {
                throw new InvalidOperationException("The selected drive does not support data disc burning.");
            }

            dynamic image = fsImage.CreateResultImage();
            // No progress is reported during the write itself, so the percentage stays at 55 until
            // Write returns.
            writer.Write(image.ImageStream);

            if (verifyAfterBurn)
            {
                Report(progress, "Verify requested — check disc readability in Explorer.", 90);
            }

            Report(progress, "Burn completed successfully.", 100, isComplete: true);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is caught ahead of the general handler so it gets its own message, and
            // it is rethrown so the awaiting caller sees it.
            Report(progress, "Burn cancelled.", 0, isError: true);
            throw;
        }
        catch (Exception ex)
        {
            Report(progress, $"Burn failed: {ex.Message}", 0, isError: true);
            throw;
        }
        finally
        {
            // Errors from deletion are swallowed so they cannot replace the burn's own exception.
            if (isIsoSource && extractedRoot is not null && Directory.Exists(extractedRoot))
            {
                try
                {
                    Directory.Delete(extractedRoot, recursive: true);
                }
                catch
                {
                    // Best effort cleanup for extracted temp content.
                }
            }
        }
    }

    private static void Report(
        IProgress<BurnProgressReport>? progress,
        string message,
        int percent,
        bool isComplete = false,
        bool isError = false)
    {
        // When progress is null this does nothing, and each call sends a new report object.
        progress?.Report(new BurnProgressReport
        {
            Message = message,
            PercentComplete = percent,
            IsComplete = isComplete,
            IsError = isError
        });
    }

    /// <summary>
    /// Drops invalid file name characters, keeps at most 32, and uppercases; "my:disc" becomes
    /// "MYDISC". An empty result falls back to "CYBEVIK".
    /// </summary>
    private static string SanitizeVolumeLabel(string label)
    {
        var invalid = Path.GetInvalidFileNameChars().ToHashSet();
        // Characters are filtered before Take(32) runs, so the limit counts only the characters
        // that are kept.
        var cleaned = new string(label.Where(c => !invalid.Contains(c)).Take(32).ToArray());

        return string.IsNullOrWhiteSpace(cleaned)
            ? "CYBEVIK"
            : cleaned.ToUpperInvariant();
    }
}
