/*
 * Shows the drive in its title and offers three destinations as radio options. The caller reads
 * SelectedKind and BrowsedFolder after OK sets a true dialog result.
 */
using System.Windows;
using Cybevik.App.Services;
using Microsoft.Win32;

namespace Cybevik.App.Dialogs;

/// <summary>
/// Asks where the extracted disc goes: Videos, Downloads or a folder the user browses to.
/// </summary>
public partial class ExtractDestinationDialog
{
    public ExtractDestinationDialog(string drivePath)
    {
        InitializeComponent();
        TitleText.Text = $"Extract {drivePath} to";
    }

    /// <summary>Null when no option was chosen.</summary>
    public ExtractDestinationKind? SelectedKind =>
        VideosOption.IsChecked == true ? ExtractDestinationKind.Videos
        : DownloadsOption.IsChecked == true ? ExtractDestinationKind.Downloads
        : BrowseOption.IsChecked == true ? ExtractDestinationKind.Browse
        : null;

    public string? BrowsedFolder { get; private set; }

    private void Browse_Checked(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog { Title = "Extract to folder" };
        if (dialog.ShowDialog(this) == true)
        {
            BrowsedFolder = dialog.FolderName;
            BrowsedText.Text = BrowsedFolder;
        }
        else if (BrowsedFolder is null)
        {
            // Cancelling the picker with no folder from an earlier browse unchecks the option, so
            // SelectedKind cannot report Browse without a folder. If a folder was picked before,
            // it stays chosen.
            BrowseOption.IsChecked = false;
        }
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
