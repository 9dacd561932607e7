using System.Windows.Forms;

namespace Cybevik.App;

/// <summary>
/// A notification-area icon shown while an extraction started from Explorer runs.
/// </summary>
public sealed class CybevikTraySession : IDisposable
{
    private readonly NotifyIcon _icon;

    private CybevikTraySession(string text)
    {
        _icon = new NotifyIcon { Icon = System.Drawing.SystemIcons.Application };
        Text = text;
        _icon.Visible = true;
    }

    public static CybevikTraySession Start(string text) => new(text);

    /// <summary>
    /// The icon's tooltip.
    /// </summary>
    public string Text
    {
        get => _icon.Text;
        set => _icon.Text = value;
    }

    public void Dispose()
    {
        _icon.Visible = false;
        _icon.Dispose();
    }
}
