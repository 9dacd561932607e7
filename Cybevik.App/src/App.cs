/*
 * Starts the WPF app: if the shell command host handles the arguments, it shuts down without a
 * window; otherwise it tries ffmpeg discovery, shows the main window, then starts its encode
 * queue.
 */
using System.Windows;
using Cybevik.App.Cli;
using Cybevik.Core.Processing;

namespace Cybevik.App;

public partial class App : System.Windows.Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        if (ShellCommandHost.TryHandle(e.Args))
        {
            Shutdown();
            return;
        }

        base.OnStartup(e);

        WarmFfmpeg();
        var mainWindow = new MainWindow();
        mainWindow.Show();
        mainWindow.BeginEncodeQueueOnStartup();
    }

    private static void WarmFfmpeg()
    {
        try
        {
            _ = MediaUpscaleService.FindFfmpeg();
        }
        catch
        {
            // Best-effort startup discovery.
        }
    }
}
