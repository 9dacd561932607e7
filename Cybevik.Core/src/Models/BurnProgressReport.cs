namespace Cybevik.Core.Models;

/// <summary>
/// One progress step of a burn; the last one is either complete or an error.
/// </summary>
public sealed class BurnProgressReport
{
    public string Message { get; init; } = "";
    public int PercentComplete { get; init; }
    public bool IsComplete { get; init; }
    public bool IsError { get; init; }
}
