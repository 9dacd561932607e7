namespace Cybevik.Core.Models;

/// <summary>
/// One progress step of an extraction or conversion, as the progress windows show it.
/// </summary>
public sealed class RipProgressReport
{
    public string Message { get; init; } = "";
    public int PercentComplete { get; init; }
    public long BytesProcessed { get; init; }
    public TimeSpan Elapsed { get; init; }
}
