/*
 * Runs a disc extraction in a progress dialog: the drive path is normalized, then after the window
 * first renders the runner copies the disc into the output root with the given options or
 * defaults. Reports and a one-second heartbeat update the bar, percent and time texts through
 * SetUiState. At the end the status shows the runner's queued notice or the result folder,
 * failures show a message box, and the dialog stops being topmost and becomes closable.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Cybevik.App.Services;
using Cybevik.Core.Models;

namespace Cybevik.App;

public partial class ExtractDiscWindow
{
    private readonly string _driveLetter;
    private readonly string _outputRoot;
    private readonly ExtractDiscOptions _options;
    private readonly DiscExtractRunner _runner = new();
    private readonly DispatcherTimer _heartbeat;
    private readonly Stopwatch _elapsed = Stopwatch.StartNew();
    private string? _resultFolder;
    private bool _isRunning;
    private int _lastPercent;

    public ExtractDiscWindow(string drivePath, string outputRoot, ExtractDiscOptions? options = null)
    {
        InitializeComponent();
        _driveLetter = ExtractDestination.NormalizeDrivePath(drivePath);
        _outputRoot = outputRoot;
        // A null options argument means default extraction settings.
        _options = options ?? new ExtractDiscOptions();
        _heartbeat = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _heartbeat.Tick += OnHeartbeatTick;
        SetUiState(0, "Preparing extraction…", awaitingFirstReport: true);
        ContentRendered += (_, _) => _ = RunExtractAsync();
    }

    private async Task RunExtractAsync()
    {
        _isRunning = true;
        _elapsed.Restart();
        _heartbeat.Start();
        // The opening text names the VIDEO_TS copy for that container and VOB-to-MKV reading for
        // any other format.
        var openingMessage = _options.ContainerFormat == DvdContainerFormat.VideoTs
            ? "Opening disc — copying VIDEO_TS (fault-tolerant VOB read)…"
            : "Opening disc — reading VOBs into MKV…";
        SetUiState(0, openingMessage, awaitingFirstReport: true);
        var progress = new Progress<RipProgressReport>(ApplyProgress);
        try
        {
            await Task.Yield();
            await _runner.RunAsync(_driveLetter, _outputRoot, _options, progress).ConfigureAwait(true);
            // ResultFolder is read from the runner after it finishes and may be null.
            _resultFolder = _runner.ResultFolder;
            // Taken before the final report below replaces it.
            var runnerStatus = StatusText.Text;

            ApplyProgress(new RipProgressReport
            {
                Message = "Complete",
                PercentComplete = 100,
                BytesProcessed = 0,
                Elapsed = _elapsed.Elapsed
            });
            TitleText.Text = "Extraction complete";
            // A runner message containing queued, in any letter case, is kept as the final status;
            // otherwise the result folder is shown, or Complete when the runner gave none.
            StatusText.Text = runnerStatus.Contains("queued", StringComparison.OrdinalIgnoreCase)
                ? runnerStatus
                : _resultFolder ?? "Complete";

            OpenFolderButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            TitleText.Text = "Extraction failed";
            StatusText.Text = ex.Message;
            ProgressBar.IsIndeterminate = false;
            MessageBox.Show(this, ex.Message, "Cybevik", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isRunning = false;
            _heartbeat.Stop();
            // Clears Topmost so the finished dialog no longer stays above other windows.
            Topmost = false;
            CloseButton.IsEnabled = true;
            ProgressBar.IsIndeterminate = false;
        }
    }

    private void ApplyProgress(RipProgressReport report)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(() => ApplyProgress(report));
            return;
        }

        _lastPercent = report.PercentComplete;
        // Zero percent while running keeps the bar indeterminate; the 100% report sent after the
        // runner returns makes it determinate even though _isRunning is still true.
        var indeterminate = _isRunning && report.PercentComplete == 0;
        SetUiState(
            report.PercentComplete,
            report.Message,
            awaitingFirstReport: indeterminate,
            report: report);
    }

    /// <summary>
    /// Shared by the constructor, the run start and every report: with a report the time line comes
    /// from the formatter, while awaiting the first report it shows elapsed time only, and
    /// otherwise the time text is left unchanged.
    /// </summary>
    private void SetUiState(
        int percent,
        string message,
        bool awaitingFirstReport = false,
        RipProgressReport? report = null)
    {
        ProgressBar.IsIndeterminate = awaitingFirstReport;
        if (!awaitingFirstReport)
        {
            ProgressBar.Value = Math.Clamp(percent, 0, 100);
        }

        // For example, percent 0 with awaitingFirstReport gives Starting…, without it 0%, and 42
        // gives 42%.
        PercentText.Text = percent > 0
            ? $"{percent}%"
            : awaitingFirstReport
                ? "Starting…"
                : "0%";

        if (report is not null)
        {
            TimeText.Text = RipProgressFormatter.FormatStatusLine(report);
        }
        else if (awaitingFirstReport)
        {
            TimeText.Text = $"Elapsed {RipProgressFormatter.FormatDuration(_elapsed.Elapsed)}";
        }

        StatusText.Text = message;
    }

    private void OnHeartbeatTick(object? sender, EventArgs _)
    {
        if (!_isRunning)
        {
            return;
        }

        var elapsed = RipProgressFormatter.FormatDuration(_elapsed.Elapsed);
        // Before any non-zero report the heartbeat explains the wait; after one it pairs elapsed
        // time with the last percent.
        if (_lastPercent > 0)
        {
            TimeText.Text = $"Elapsed {elapsed} · {_lastPercent}%";
            return;
        }

        TimeText.Text = $"Elapsed {elapsed} · analyzing disc (first time may take a minute)…";
    }

    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        // The folder is rechecked because the runner may report none or it may have been removed
        // since.
        if (_resultFolder is null || !Directory.Exists(_resultFolder))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = _resultFolder,
            UseShellExecute = true
        });
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
