using System.Runtime.Versioning;
using Cybevik.Core.Models;
using Microsoft.Win32;

namespace Cybevik.Burn.Shell;

/// <summary>
/// The "Cybevik" menu on Explorer's drive right-click menu, for the current user only.
/// </summary>
public static class WindowsShellIntegration
{
    private const string MenuKeyPath = @"Software\Classes\Drive\shell\Cybevik";

    // Key names sort the entries; the arguments are the ones ShellCommandHost reads.
    private static readonly (string Key, string Label, string Arguments)[] Commands =
    [
        ("1feature", "Feature.mkv", ""),
        ("2mp4", "MP4", " --encode mp4"),
        ("3all", "All files", " --scope all"),
        ("4clips", "Clips", " --scope clips"),
        ("5menus", "Menu VOBs", " --scope menus")
    ];

    [SupportedOSPlatform("windows")]
    public static void Register(string exePath)
    {
        using var menu = Registry.CurrentUser.CreateSubKey(MenuKeyPath);
        menu.SetValue("MUIVerb", "Cybevik");
        menu.SetValue("SubCommands", "");
        using var commands = menu.CreateSubKey("shell");
        commands.SetValue("", Commands[0].Key);
        foreach (var (key, label, arguments) in Commands)
        {
            using var entry = commands.CreateSubKey(key);
            entry.SetValue("MUIVerb", label);
            using var command = entry.CreateSubKey("command");
            // %1 stays unquoted: Explorer passes "D:\", and a quote after that backslash would be
            // read as an escaped quote, swallowing the arguments that follow.
            command.SetValue("", $"\"{exePath}\" --extract-disc %1 --shell{arguments}");
        }
    }

    [SupportedOSPlatform("windows")]
    public static void Unregister() =>
        Registry.CurrentUser.DeleteSubKeyTree(MenuKeyPath, throwOnMissingSubKey: false);

    public static DvdExtractScope ParseScope(string text) => text.ToLowerInvariant() switch
    {
        "all" => DvdExtractScope.All,
        "clips" => DvdExtractScope.Clips,
        "menus" => DvdExtractScope.Menus,
        _ => DvdExtractScope.Auto
    };

    public static EncodeTargetFormat ParseEncode(string text) =>
        text.Equals("mp4", StringComparison.OrdinalIgnoreCase) ? EncodeTargetFormat.Mp4 : EncodeTargetFormat.KeepFile;
}
