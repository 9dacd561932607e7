using Cybevik.App.Services;

namespace Cybevik.App;

/// <summary>
/// The extract window of the Explorer menu's quick path, with the tray icon's text following the
/// progress.
/// </summary>
public sealed class ShellExtractProgressWindow : ExtractDiscWindow
{
    public ShellExtractProgressWindow(string drivePath, string outputRoot, CybevikTraySession tray, ExtractDiscOptions options)
        : base(drivePath, outputRoot, options)
    {
        ProgressBar.ValueChanged += (_, e) => tray.Text = $"Cybevik — extracting disc… {e.NewValue:0}%";
    }
}
