/*
 * Kinds of extraction output root. Browse pairs with a chosen folder path.
 */
namespace Cybevik.App.Services;

public enum ExtractDestinationKind
{
    Videos,

    Downloads,

    Browse
}
