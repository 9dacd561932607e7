/*
 * xUnit tests that burn to a recorder id that is a file path, then read that file back with
 * IsoImageService. They compare the sorted relative file list and each file's bytes against the
 * source folder. The cases are a folder source with progress reports, an ISO source with verify on
 * and its temporary extraction removed, and the errors for a non-image file and a blank recorder.
 */
using Cybevik.Burn.Burning;
using Cybevik.Core.Iso;
using Cybevik.Core.Models;

namespace Cybevik.Tests;

/// <summary>
/// Burns onto the IMAPI2 stand-in, whose recorder id names the file the image is written to.
/// </summary>
public class BurnTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temporary folder, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("cybevik-burn-").FullName;

    // Loads the stand-in's assembly, where ImapiCom finds the ProgIds off Windows.
    public BurnTests() => System.Reflection.Assembly.Load("Imapi2");

    [Fact]
    public async Task BurnsFolderToImageWithSameFiles()
    {
        var source = MakeSourceFolder();
        var disc = Path.Combine(_folder, "disc.iso");
        var reports = new List<BurnProgressReport>();

        await new DiscBurnService().BurnAsync(source, disc, "", false, new SynchronousProgress<BurnProgressReport>(reports.Add));

        AssertSameFiles(source, disc);
        // The final report must mark completion at 100% with no error.
        Assert.True(reports[^1] is { IsComplete: true, IsError: false, PercentComplete: 100 });
    }

    [Fact]
    public async Task BurnsIsoAndRemovesExtractedFolder()
    {
        var source = MakeSourceFolder();
        var image = Path.Combine(_folder, "source.iso");
        // Makes the ISO source by first burning the folder to a file labelled SOURCE.
        await new DiscBurnService().BurnAsync(source, image, "SOURCE", false, null);
        // Records the subfolders of the temporary extraction root. Burning the image must leave
        // this list unchanged, so whatever it extracts has to be removed.
        var extractRoot = Path.Combine(Path.GetTempPath(), "Cybevik");
        var before = Directory.Exists(extractRoot) ? Directory.GetDirectories(extractRoot) : [];
        var disc = Path.Combine(_folder, "disc.iso");

        // A null label with verify on exercises the image-source path.
        await new DiscBurnService().BurnAsync(image, disc, null, true, null);

        AssertSameFiles(source, disc);
        Assert.Equal(before, Directory.GetDirectories(extractRoot));
    }

    [Fact]
    public async Task RejectsOtherFilesAndMissingRecorder()
    {
        var text = Path.Combine(_folder, "notes.txt");
        File.WriteAllText(text, "not an image");
        var reports = new List<BurnProgressReport>();

        // A .txt source must throw NotSupportedException. Its last progress report must be flagged
        // as an error, not complete, and its message must start with "Burn failed: ".
        await Assert.ThrowsAsync<NotSupportedException>(() => new DiscBurnService().BurnAsync(
            text, Path.Combine(_folder, "disc.iso"), "", false, new SynchronousProgress<BurnProgressReport>(reports.Add)));
        Assert.True(reports[^1] is { IsError: true, IsComplete: false });
        Assert.StartsWith("Burn failed: ", reports[^1].Message);

        // A recorder id of only whitespace must be rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => new DiscBurnService().BurnAsync(MakeSourceFolder(), " ", "", false, null));
    }

    private string MakeSourceFolder()
    {
        var source = Directory.CreateDirectory(Path.Combine(_folder, "source")).FullName;
        File.WriteAllText(Path.Combine(source, "readme.txt"), "Cybevik burn test");
        Directory.CreateDirectory(Path.Combine(source, "photos"));
        // Writes 5,000 bytes that cycle through 0–255 as the cast wraps, so the comparison checks
        // file content as well as names.
        File.WriteAllBytes(Path.Combine(source, "photos", "trip.jpg"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
        return source;
    }

    private void AssertSameFiles(string source, string image)
    {
        var extracted = Directory.CreateDirectory(Path.Combine(_folder, "readback")).FullName;
        new IsoImageService().ExtractAll(image, extracted, null);
        // Sorted relative paths let the two trees compare as lists, whatever order the directories
        // enumerate in.
        string[] Files(string root) => [.. Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f)).Order()];

        Assert.Equal(Files(source), Files(extracted));
        foreach (var file in Files(source))
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(source, file)), File.ReadAllBytes(Path.Combine(extracted, file)));
        }
    }

    public void Dispose() => Directory.Delete(_folder, recursive: true);
}
