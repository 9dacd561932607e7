/*
 * Handles command-line switches before the normal app starts: adding or removing the Explorer
 * drive menu, or extracting a disc. TryHandle returns true when it used the arguments, and false
 * when there are none or the first switch is unknown. Extraction is guarded by DiscExtractSession.
 * TryBegin must succeed first. End is then called either by RunExtractDisc's finally when no
 * window opened, or by the window's Closed handler once one has. The --shell path writes to
 * Downloads and shows a tray icon with a progress window. Otherwise, output comes from --output or
 * from a destination dialog.
 */
using System.Windows;
using Cybevik.App.Dialogs;
using Cybevik.App.Services;
using Cybevik.Burn.Shell;

namespace Cybevik.App.Cli;

public static class ShellCommandHost
{
    public static bool TryHandle(string[] args)
    {
        if (args.Length == 0)
            return false;

        // This is resolved before any switch is matched, so it throws even for unknown switches
        // when the process path is unavailable.
        var exe = Environment.ProcessPath ?? throw new InvalidOperationException("Process path unavailable.");

        if (args[0].Equals("--register-shell", StringComparison.OrdinalIgnoreCase))
        {
            WindowsShellIntegration.Register(exe);
            MessageBox.Show(
                "Cybevik was added to the drive right-click menu in Explorer.\n\n" +
                "Right-click disc drive → Cybevik:\n" +
                "• Feature.mkv (default) · MP4 · All files · Clips · Menu VOBs",
                "Cybevik", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        if (args[0].Equals("--unregister-shell", StringComparison.OrdinalIgnoreCase))
        {
            WindowsShellIntegration.Unregister();
            MessageBox.Show("Explorer right-click menu removed.", "Cybevik", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        if (args[0].Equals("--extract-disc", StringComparison.OrdinalIgnoreCase))
        {
            RunExtractDisc(args);
            return true;
        }

        return false;
    }

    private static void RunExtractDisc(string[] args)
    {
        // Only one extraction may run at a time. TryBegin fails while another session is active,
        // and then nothing is started or ended here.
        if (!DiscExtractSession.TryBegin())
        {
            MessageBox.Show(
                "An extraction is already running.\n\n" +
                "Wait for the progress window to finish before starting another extract.",
                "Cybevik — busy",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        // This tracks who owns ending the session. Once a window is shown, its Closed handler
        // calls End, so the finally below must skip it to avoid ending the session twice.
        var progressWindowShown = false;
        try
        {
            RunExtractDiscCore(args, ref progressWindowShown);
        }
        finally
        {
            if (!progressWindowShown)
                DiscExtractSession.End();
        }
    }

    private static void RunExtractDiscCore(string[] args, ref bool progressWindowShown)
    {
        // args[0] is the --extract-disc switch, so the drive must follow at index 1.
        if (args.Length < 2)
        {
            MessageBox.Show("Missing drive path.", "Cybevik", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        string normalizedDrive;
        try
        {
            // Any normalization error is shown as a warning and aborts. The result later gets ":\"
            // appended, so it is used as a bare drive name.
            normalizedDrive = ExtractDestination.NormalizeDrivePath(args[1]);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Cybevik", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // A --shell switch at any position selects the quick path. That path ignores --output and
        // any dialog and always writes to Downloads.
        var isShellQuick = args.Any(a => a.Equals("--shell", StringComparison.OrdinalIgnoreCase));
        var scope = ParseScopeArgument(args);
        var encodeAfter = ParseEncodeArgument(args);

        string outputRoot;
        if (isShellQuick)
        {
            outputRoot = ExtractDestination.ResolveRoot(ExtractDestinationKind.Downloads);
        }
        else if (TryParseOutputArgument(args, out var kind, out var browsedPath))
            outputRoot = ExtractDestination.ResolveRoot(kind, browsedPath);
        else
        {
            // Only reached when no valid --output was given; cancelling the dialog or leaving no
            // kind selected aborts with no extraction.
            // The dialog is the app's first window; closing it must not shut the app down before the
            // extract window opens. App shuts down itself once TryHandle returns.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            var destDialog = new ExtractDestinationDialog(normalizedDrive + ":\\");
            // A cancelled dialog or one closed with no kind selected returns here. The finally in
            // RunExtractDisc then ends the session.
            if (destDialog.ShowDialog() != true || destDialog.SelectedKind is not { } dialogKind)
                return;
            outputRoot = ExtractDestination.ResolveRoot(dialogKind, destDialog.BrowsedFolder);
        }

        if (isShellQuick)
        {
            // The tray is declared outside the try so the finally can dispose it even if the
            // progress window fails to construct.
            CybevikTraySession? tray = null;
            try
            {
                tray = CybevikTraySession.Start("Cybevik — extracting disc…");
                var progress = new ShellExtractProgressWindow(
                    normalizedDrive + ":\\",
                    outputRoot,
                    tray,
                    new ExtractDiscOptions
                    {
                        ShellFastPath = true,
                        ExtractScope = scope,
                        PostRipEncode = encodeAfter,
                        EncodeAfterRip = encodeAfter != Core.Models.EncodeTargetFormat.KeepFile
                    });
                // The handler is subscribed before the flag is set. This way the session ends when
                // the window closes instead of in RunExtractDisc's finally.
                progress.Closed += (_, _) => DiscExtractSession.End();
                progressWindowShown = true;
                progress.ShowDialog();
            }
            finally
            {
                // The tray is disposed after the modal progress window returns, or after an
                // exception.
                tray?.Dispose();
            }
            return;
        }

        var window = new ExtractDiscWindow(
            normalizedDrive + ":\\",
            outputRoot,
            new ExtractDiscOptions
            {
                ShellFastPath = false,
                ExtractScope = scope,
                PostRipEncode = encodeAfter,
                EncodeAfterRip = encodeAfter != Core.Models.EncodeTargetFormat.KeepFile
            });

        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        window.ShowInTaskbar = true;
        // This is the same handoff as on the shell path: closing the window ends the session, and
        // the flag stops the finally from doing it too.
        window.Closed += (_, _) => DiscExtractSession.End();
        progressWindowShown = true;
        window.Activate();
        window.Focus();
        window.ShowDialog();
    }

    private static bool TryParseOutputArgument(string[] args, out ExtractDestinationKind kind, out string? browsedPath)
    {
        kind = ExtractDestinationKind.Videos;
        browsedPath = null;

        // The scan starts after the switch and the drive. It stops one short of the end so a
        // trailing --output with no value is ignored. An unknown value that is not an existing
        // folder falls through to later --output switches. For example, "--output D:\Rips" with
        // that folder present yields Browse with its full path.
        for (var i = 2; i < args.Length - 1; i++)
        {
            if (!args[i].Equals("--output", StringComparison.OrdinalIgnoreCase))
                continue;

            switch (args[i + 1].ToLowerInvariant())
            {
                case "videos":
                    kind = ExtractDestinationKind.Videos;
                    return true;
                case "downloads":
                    kind = ExtractDestinationKind.Downloads;
                    return true;
                default:
                    if (Directory.Exists(args[i + 1]))
                    {
                        kind = ExtractDestinationKind.Browse;
                        browsedPath = Path.GetFullPath(args[i + 1]);
                        return true;
                    }
                    break;
            }
        }

        return false;
    }

    private static Core.Models.DvdExtractScope ParseScopeArgument(string[] args)
    {
        // The first --scope that has a following value wins. Without one, Auto is used.
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i].Equals("--scope", StringComparison.OrdinalIgnoreCase))
                return WindowsShellIntegration.ParseScope(args[i + 1]);
        }

        return Core.Models.DvdExtractScope.Auto;
    }

    private static Core.Models.EncodeTargetFormat ParseEncodeArgument(string[] args)
    {
        // The first --encode with a value wins. The KeepFile default also leaves EncodeAfterRip
        // false in the options built above.
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (args[i].Equals("--encode", StringComparison.OrdinalIgnoreCase))
                return WindowsShellIntegration.ParseEncode(args[i + 1]);
        }

        return Core.Models.EncodeTargetFormat.KeepFile;
    }
}
