namespace Cybevik.Core.Models;

/// <summary>
/// What happens to an extracted MKV afterwards: kept as it is, or encoded to MP4.
/// </summary>
public enum EncodeTargetFormat
{
    KeepFile,
    Mp4
}
