// Stand-in for Windows' IMAPI2, which drives a real disc burner and is not rebuilt here. These
// classes carry the IMAPI2 ProgIds and only the members DiscBurnService calls; the image is a real
// ISO 9660 (+ Joliet) image built by DiscUtils, and "burning" writes it to the file named by the
// recorder id.
using System.Runtime.InteropServices;
using DiscUtils.Iso9660;

namespace Imapi2;

[ProgId("IMAPI2.MsftDiscRecorder2")]
public class MsftDiscRecorder2
{
    public string? RecorderId { get; private set; }

    public void InitializeDiscRecorder(string recorderUniqueId) => RecorderId = recorderUniqueId;
}

[ProgId("IMAPI2FS.MsftFileSystemImage")]
public class MsftFileSystemImage
{
    private const int FsiFileSystemJoliet = 2;
    private readonly CDBuilder _builder = new();

    public MsftFileSystemImage() => Root = new FsiDirectoryItem(_builder);

    public int FileSystemsToCreate { get; set; }

    public string VolumeName { get; set; } = "";

    public FsiDirectoryItem Root { get; }

    public FileSystemImageResult CreateResultImage()
    {
        _builder.UseJoliet = (FileSystemsToCreate & FsiFileSystemJoliet) != 0;
        _builder.VolumeIdentifier = VolumeName;
        return new FileSystemImageResult(_builder.Build());
    }
}

public class FsiDirectoryItem(CDBuilder builder)
{
    public void AddTree(string sourceDirectory, bool includeBaseDirectory)
    {
        var imageRoot = includeBaseDirectory ? new DirectoryInfo(sourceDirectory).Name + "\\" : "";
        foreach (var directory in Directory.EnumerateDirectories(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            builder.AddDirectory(imageRoot + ImagePath(sourceDirectory, directory));
        }

        foreach (var file in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            builder.AddFile(imageRoot + ImagePath(sourceDirectory, file), file);
        }
    }

    private static string ImagePath(string root, string path) =>
        Path.GetRelativePath(root, path).Replace(Path.DirectorySeparatorChar, '\\');
}

public class FileSystemImageResult(Stream imageStream)
{
    public Stream ImageStream { get; } = imageStream;
}

[ProgId("IMAPI2.MsftDiscFormat2Data")]
public class MsftDiscFormat2Data
{
    public MsftDiscRecorder2? Recorder { get; set; }

    public string ClientName { get; set; } = "";

    public bool ForceMediaToBeClosed { get; set; }

    public bool IsRecorderSupported(MsftDiscRecorder2 recorder) => !string.IsNullOrEmpty(recorder.RecorderId);

    public void Write(Stream imageStream)
    {
        using var disc = File.Create(Recorder?.RecorderId ?? throw new InvalidOperationException("No recorder set."));
        imageStream.CopyTo(disc);
    }
}
