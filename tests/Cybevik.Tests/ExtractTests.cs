using Cybevik.App.Services;
using Cybevik.Burn.Shell;
using Cybevik.Core.Models;

namespace Cybevik.Tests;

/// <summary>
/// Sharing the collection makes these tests run one after another, not in parallel with the other
/// tests that use the same drive folder and queue file.
/// </summary>
[Collection(StandInDriveCollection.Name)]
public class ExtractTests(StandInDrive drive) : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("cybevik-extract-").FullName;

    [Fact]
    public async Task ExtractsLargestTitleSetToFeatureMkv()
    {
        var runner = new DiscExtractRunner();

        await runner.RunAsync(StandInDrive.Letter, _folder, new ExtractDiscOptions(), null);

        // The runner makes its result folder directly under the given root and exposes it as
        // ResultFolder.
        Assert.Equal(_folder, Path.GetDirectoryName(runner.ResultFolder));
        Assert.Equal(["Feature.mkv"], Directory.GetFiles(runner.ResultFolder!).Select(Path.GetFileName));
        // The default scope takes the larger title set, VTS_01, and joins both of its VOBs. The
        // result is therefore about 4 s long, not the length of either half.
        Assert.InRange(Media.Duration(Path.Combine(runner.ResultFolder!, "Feature.mkv")), 3.8, 4.2);
    }

    [Fact]
    public async Task ExtractsClipsAndCopiesMenus()
    {
        var runner = new DiscExtractRunner();
        // With the Clips scope, only VTS_02 is extracted here, at about 1 s.
        await runner.RunAsync(StandInDrive.Letter, _folder, new ExtractDiscOptions { ExtractScope = DvdExtractScope.Clips }, null);
        Assert.Equal(["VTS_02.mkv"], Directory.GetFiles(runner.ResultFolder!).Select(Path.GetFileName));
        Assert.InRange(Media.Duration(Path.Combine(runner.ResultFolder!, "VTS_02.mkv")), 0.8, 1.2);
        var clipsFolder = runner.ResultFolder;

        await runner.RunAsync(StandInDrive.Letter, _folder, new ExtractDiscOptions { ExtractScope = DvdExtractScope.Menus }, null);

        // A second run on the same root gets a new result folder; it does not reuse the first one.
        Assert.NotEqual(clipsFolder, runner.ResultFolder);
        foreach (var menu in new[] { "VIDEO_TS.VOB", "VTS_01_0.VOB" })
        {
            // Menu VOBs are copied byte for byte, not remuxed.
            Assert.Equal(File.ReadAllBytes(Path.Combine(drive.VideoTs, menu)), File.ReadAllBytes(Path.Combine(runner.ResultFolder!, menu)));
        }

        // Exactly two files are written, the two menu VOBs, and nothing else.
        Assert.Equal(2, Directory.GetFiles(runner.ResultFolder!).Length);
    }

    [Fact]
    public async Task RefusesDriveWithoutVideoTs()
    {
        var error = await Assert.ThrowsAsync<DirectoryNotFoundException>(
            () => new DiscExtractRunner().RunAsync("Q", _folder, new ExtractDiscOptions(), null));
        Assert.Contains("No VIDEO_TS", error.Message);
    }

    [Fact]
    public void NormalizesDrivesAndResolvesBrowsedRoot()
    {
        // Lower case, a colon, a trailing backslash and surrounding spaces all reduce to the bare
        // letter. A word longer than one letter is refused.
        Assert.All(["d", "D:", "D:\\", " d: "], text => Assert.Equal("D", ExtractDestination.NormalizeDrivePath(text)));
        Assert.Throws<ArgumentException>(() => ExtractDestination.NormalizeDrivePath("DVD"));
        // Browse returns the folder it is given, and throws when no folder is given.
        Assert.Equal(_folder, ExtractDestination.ResolveRoot(ExtractDestinationKind.Browse, _folder));
        Assert.Throws<ArgumentException>(() => ExtractDestination.ResolveRoot(ExtractDestinationKind.Browse));
    }

    [Fact]
    public async Task SessionRefusesSecondBeginUntilEnd()
    {
        var started = new SemaphoreSlim(0);
        var end = new SemaphoreSlim(0);
        // LongRunning gives the owner a thread of its own. TryBegin and End then run on the same
        // thread, and waiting for the release blocks only that thread.
        var owner = Task.Factory.StartNew(() =>
        {
            Assert.True(DiscExtractSession.TryBegin());
            started.Release();
            end.Wait();
            DiscExtractSession.End();
        }, TaskCreationOptions.LongRunning);
        await started.WaitAsync();

        // While the owner holds the session, a begin from another thread fails.
        Assert.False(await Task.Run(DiscExtractSession.TryBegin));
        end.Release();
        await owner;
        // Once End has run, a fresh begin succeeds. It is ended straight away so that later tests
        // can begin too.
        Assert.True(await Task.Factory.StartNew(() =>
        {
            var began = DiscExtractSession.TryBegin();
            DiscExtractSession.End();
            return began;
        }, TaskCreationOptions.LongRunning));
    }

    [Fact]
    public void ShellWordsParseToScopeAndEncode()
    {
        // Parsing ignores case. An unknown scope word falls back to Auto, and an unknown encode
        // word falls back to KeepFile.
        Assert.Equal(
            [DvdExtractScope.All, DvdExtractScope.Clips, DvdExtractScope.Menus, DvdExtractScope.Menus, DvdExtractScope.Auto],
            new[] { "all", "clips", "menus", "MENUS", "everything" }.Select(WindowsShellIntegration.ParseScope));
        Assert.Equal(
            [EncodeTargetFormat.Mp4, EncodeTargetFormat.Mp4, EncodeTargetFormat.KeepFile],
            new[] { "mp4", "MP4", "avi" }.Select(WindowsShellIntegration.ParseEncode));
    }

    public void Dispose() => Directory.Delete(_folder, recursive: true);
}
