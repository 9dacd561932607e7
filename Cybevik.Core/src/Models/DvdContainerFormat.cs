namespace Cybevik.Core.Models;

/// <summary>
/// The form extracted titles take: remuxed MKV files, or the whole VIDEO_TS folder copied.
/// </summary>
public enum DvdContainerFormat
{
    Mkv,
    VideoTs
}
