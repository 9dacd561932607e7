namespace Cybevik.Core.Models;

/// <summary>
/// The container a converted file is written in; both hold H.264 video and AAC audio.
/// </summary>
public enum VideoConvertTarget
{
    Mp4,
    Mkv
}
