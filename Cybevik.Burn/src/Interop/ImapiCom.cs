using System.Reflection;
using System.Runtime.InteropServices;

namespace Cybevik.Burn.Interop;

/// <summary>
/// Creates the IMAPI2 COM objects by ProgId.
/// </summary>
public static class ImapiCom
{
    /// <summary>
    /// Without COM (off Windows) the ProgId is looked up among the loaded types instead, which is
    /// how a stand-in carrying [ProgId] plugs in.
    /// </summary>
    public static object Create(string progId)
    {
        var type = (OperatingSystem.IsWindows() ? Type.GetTypeFromProgID(progId) : null)
            ?? AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(ExportedTypes)
                .FirstOrDefault(candidate => candidate.GetCustomAttribute<ProgIdAttribute>()?.Value == progId)
            ?? throw new InvalidOperationException($"{progId} is not available; IMAPI2 needs Windows.");
        return Activator.CreateInstance(type)!;
    }

    // An assembly whose references are missing here (WPF, off Windows) is passed over.
    private static Type[] ExportedTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetExportedTypes();
        }
        catch (FileNotFoundException)
        {
            return [];
        }
    }
}
