/*
 * Drives the main window. At construction it fills the recorder list from IMAPI2. It opens a
 * ConvertVideoWindow for the picked files. It gathers a source, recorder, label and verify flag,
 * which Burn_Click hands to DiscBurnService with a progress callback that updates the bar and
 * status text. BeginEncodeQueueOnStartup is a separate public entry that empties the encode queue
 * and opens a conversion window for each MP4 entry.
 */
using System.Windows;
using Cybevik.App.Services;
using Cybevik.Burn.Burning;
using Cybevik.Burn.Interop;
using Cybevik.Core.Models;
using Microsoft.Win32;

namespace Cybevik.App;

public partial class MainWindow
{
    private readonly DiscBurnService _burnService = new();

    public MainWindow()
    {
        InitializeComponent();
        Title = AppInfo.FullTitle;
        TitleText.Text = AppInfo.FullTitle;
        TaglineText.Text = AppInfo.Tagline;
        CopyrightText.Text = AppInfo.CopyrightNotice;
        LoadRecorders();
    }

    /// <summary>
    /// Opens a conversion for each encode queued by an extraction from Explorer's menu, in that
    /// file's folder.
    /// </summary>
    public void BeginEncodeQueueOnStartup()
    {
        // TakeAll deletes the queue file before returning, so each entry is seen once. KeepFile
        // entries are read and then dropped without opening a window.
        foreach (var (file, format) in EncodeQueue.TakeAll())
        {
            if (format == EncodeTargetFormat.Mp4)
            {
                // The output folder is the queued file's own folder, so the MP4 is written beside
                // the extracted MKV.
                new ConvertVideoWindow([file], Path.GetDirectoryName(file)!, VideoConvertTarget.Mp4) { Owner = this }.Show();
            }
        }
    }

    private void LoadRecorders()
    {
        try
        {
            // dynamic lets the COM object's Count and indexer be used without typed interop. Each
            // item is a recorder's unique id string, which Burn_Click later passes as the
            // recorder.
            dynamic discMaster = ImapiCom.Create("IMAPI2.MsftDiscMaster2");
            for (var i = 0; i < discMaster.Count; i++)
            {
                RecorderBox.Items.Add((string)discMaster[i]);
            }

            // The first recorder is selected when any exist. With none, the status line says so,
            // and Burn_Click would pass an empty id, because SelectedItem is null.
            RecorderBox.SelectedIndex = RecorderBox.Items.Count > 0 ? 0 : -1;
            BurnStatusText.Text = RecorderBox.Items.Count > 0 ? "" : "No disc recorder found.";
        }
        catch (Exception ex)
        {
            // If the COM object cannot be created, the list stays empty and the error shows only
            // in the status line.
            BurnStatusText.Text = ex.Message;
        }
    }

    private void ConvertVideo_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Convert video",
            Multiselect = true,
            Filter = "Video files|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.mpg;*.mpeg;*.vob;*.ts;*.m2ts;*.webm|All files|*.*"
        };
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        // Index 1 of the target box picks MKV. Any other index, including -1 for no selection,
        // picks MP4.
        var target = ConvertTargetBox.SelectedIndex == 1 ? VideoConvertTarget.Mkv : VideoConvertTarget.Mp4;
        // Output goes to the folder of the first picked file.
        new ConvertVideoWindow(dialog.FileNames, Path.GetDirectoryName(dialog.FileNames[0])!, target) { Owner = this }.Show();
    }

    private void BurnIso_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Title = "Burn ISO image", Filter = "ISO images|*.iso" };
        if (dialog.ShowDialog(this) == true)
        {
            BurnSourceBox.Text = dialog.FileName;
        }
    }

    private void BurnFolder_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = "Burn folder" };
        if (dialog.ShowDialog(this) == true)
        {
            BurnSourceBox.Text = dialog.FolderName;
        }
    }

    private async void Burn_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled for the whole burn, so a second click cannot start an
        // overlapping one. The finally block turns it back on whether the burn succeeded or threw.
        BurnButton.IsEnabled = false;
        // Progress<T> created here on the UI thread posts each report back to that thread, so the
        // handler can set the controls directly.
        var progress = new Progress<BurnProgressReport>(report =>
        {
            BurnProgressBar.Value = report.PercentComplete;
            BurnStatusText.Text = report.Message;
        });
        try
        {
            // An empty label leaves the name to the service: the folder's or the image's.
            await _burnService.BurnAsync(
                BurnSourceBox.Text,
                RecorderBox.SelectedItem as string ?? "",
                VolumeLabelBox.Text.Trim(),
                VerifyBox.IsChecked == true,
                progress);
        }
        catch (Exception ex)
        {
            // The catch keeps exceptions inside this async void handler. Any exception that
            // escapes such a handler is rethrown on the dispatcher instead of reaching a caller.
            MessageBox.Show(this, ex.Message, "Cybevik", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            BurnButton.IsEnabled = true;
        }
    }
}
