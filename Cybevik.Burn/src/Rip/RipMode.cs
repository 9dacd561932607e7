/*
 * Lists the ways a disc can be ripped: to files in a folder, to an ISO of files, or to an ISO of
 * raw sectors.
 */
namespace Cybevik.Burn.Rip;

public enum RipMode
{
    FilesToFolder,
    FilesToIso,
    RawSectorsToIso
}
