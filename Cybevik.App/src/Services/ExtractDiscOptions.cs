using Cybevik.Core.Models;

namespace Cybevik.App.Services;

public sealed class ExtractDiscOptions
{
    /// <summary>Started from Explorer's menu: no prompt, output under Downloads.</summary>
    public bool ShellFastPath { get; init; }

    public DvdExtractScope ExtractScope { get; init; }

    public DvdContainerFormat ContainerFormat { get; init; }

    /// <summary>Queues each extracted MKV for encoding to PostRipEncode the next time Cybevik opens.</summary>
    public bool EncodeAfterRip { get; init; }

    public EncodeTargetFormat PostRipEncode { get; init; }
}
