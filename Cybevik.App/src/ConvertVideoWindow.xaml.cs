/*
 * Runs a batch video conversion in a progress dialog: once the window first renders, the converter
 * writes every input file to the output directory while progress reports update the bar, percent,
 * time and status texts. Between reports, a one-second timer fills the time line from a stopwatch
 * and the last percent. Success enables the open-folder button, failure shows the error in a
 * message box, and either way the close button is enabled at the end.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using Cybevik.App.Services;
using Cybevik.Core.Models;
using Cybevik.Core.Processing;

namespace Cybevik.App;

public partial class ConvertVideoWindow
{
    private readonly VideoFileConvertService _converter = new();
    private readonly DispatcherTimer _heartbeat;
    private readonly Stopwatch _elapsed = Stopwatch.StartNew();
    private readonly IReadOnlyList<string> _inputFiles;
    private readonly string _outputDirectory;
    private readonly VideoConvertTarget _target;
    private string? _outputDirectoryResult;
    private bool _isRunning;
    /// <summary>
    /// Last percent seen by ApplyProgress, which the heartbeat shows next to elapsed time until the
    /// next report arrives.
    /// </summary>
    private int _lastPercent;

    public ConvertVideoWindow(IReadOnlyList<string> inputFiles, string outputDirectory, VideoConvertTarget target)
    {
        InitializeComponent();
        _inputFiles = inputFiles;
        _outputDirectory = outputDirectory;
        _target = target;
        _heartbeat = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _heartbeat.Tick += OnHeartbeatTick;
        SetUiState(0, $"Converting {_inputFiles.Count} file(s)…", indeterminate: true);
        // Work starts only after ContentRendered, so the dialog is visible first; the task is
        // discarded, so RunConvertAsync must catch its own failures.
        ContentRendered += (_, _) => _ = RunConvertAsync();
    }

    private async Task RunConvertAsync()
    {
        _isRunning = true;
        _elapsed.Restart();
        _heartbeat.Start();
        var progress = new Progress<RipProgressReport>(ApplyProgress);
        try
        {
            // Yields once so the handler returns to the dispatcher before the conversion call
            // starts.
            await Task.Yield();
            // ConfigureAwait(true) resumes on the UI thread, which the control writes below need.
            await _converter.ConvertFilesAsync(_inputFiles, _outputDirectory, _target, progress).ConfigureAwait(true);
            _outputDirectoryResult = _outputDirectory;
            // This final report runs while _isRunning is still true, but its non-zero percent
            // keeps the bar determinate.
            ApplyProgress(new RipProgressReport
            {
                Message = "Complete",
                PercentComplete = 100,
                BytesProcessed = 0,
                Elapsed = _elapsed.Elapsed
            });
            TitleText.Text = "Conversion complete";
            StatusText.Text = _outputDirectory;
            OpenFolderButton.IsEnabled = true;
        }
        catch (Exception ex)
        {
            TitleText.Text = "Conversion failed";
            StatusText.Text = ex.Message;
            ProgressBar.IsIndeterminate = false;
            MessageBox.Show(this, ex.Message, "Cybevik", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            _isRunning = false;
            _heartbeat.Stop();
            CloseButton.IsEnabled = true;
            ProgressBar.IsIndeterminate = false;
        }
    }

    private void ApplyProgress(RipProgressReport report)
    {
        // Reports may arrive off the UI thread; they are re-queued onto the dispatcher instead of
        // touching controls directly.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(() => ApplyProgress(report));
            return;
        }

        _lastPercent = report.PercentComplete;
        // Zero percent during a run means no real progress yet, so the bar spins and shows
        // Starting…; a report of 37 fills the bar to 37 and shows 37%.
        var indeterminate = _isRunning && report.PercentComplete == 0;
        ProgressBar.IsIndeterminate = indeterminate;
        if (!indeterminate)
        {
            ProgressBar.Value = Math.Clamp(report.PercentComplete, 0, 100);
        }

        PercentText.Text = report.PercentComplete > 0
            ? $"{report.PercentComplete}%"
            : (indeterminate ? "Starting…" : "0%");
        TimeText.Text = RipProgressFormatter.FormatStatusLine(report);
        StatusText.Text = report.Message;
    }

    private void OnHeartbeatTick(object? sender, EventArgs e)
    {
        // Ticks after the run ends are ignored, so the final status line stays.
        if (!_isRunning)
        {
            return;
        }

        var elapsed = RipProgressFormatter.FormatDuration(_elapsed.Elapsed);
        TimeText.Text = _lastPercent > 0
            ? $"Elapsed {elapsed} · {_lastPercent}%"
            : $"Elapsed {elapsed}…";
    }

    private void SetUiState(int percent, string message, bool indeterminate)
    {
        ProgressBar.IsIndeterminate = indeterminate;
        if (!indeterminate)
        {
            ProgressBar.Value = Math.Clamp(percent, 0, 100);
        }

        PercentText.Text = indeterminate ? "Starting…" : $"{percent}%";
        StatusText.Text = message;
    }

    private void OpenFolder_Click(object sender, RoutedEventArgs e)
    {
        // The button is enabled only after success, but the directory is rechecked because it may
        // have been removed since.
        if (_outputDirectoryResult is null || !Directory.Exists(_outputDirectoryResult))
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = _outputDirectoryResult,
            UseShellExecute = true
        });
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
