namespace Cybevik.Core.Models;

/// <summary>
/// Which parts of a DVD are extracted.
/// </summary>
public enum DvdExtractScope
{
    /// <summary>The title set with the most VOB bytes, to Feature.mkv.</summary>
    Auto,

    /// <summary>Every title set, one MKV each.</summary>
    All,

    /// <summary>Every title set but the feature.</summary>
    Clips,

    /// <summary>The menu VOBs (VIDEO_TS.VOB and VTS_nn_0.VOB), copied as they are.</summary>
    Menus
}
