/*
 * Reads the default Glambot table JSON embedded in this assembly and parses it into a
 * RobotMovementTable.
 */
using System.IO;
using System.Reflection;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

/// <summary>
/// The default Glambot movement table, shipped with the library as an embedded resource.
/// </summary>
public static class DobotGlambotDefaults
{
    /// <summary>
    /// This must match the embedded resource's manifest name exactly.
    /// </summary>
    private const string ResourceName = "GalriVio.Client.RoboticsLibrary.DobotLibrary.glambot-default-table.json";

    public static string Json
    {
        // Each access reopens the stream and rereads the whole resource. A missing resource throws
        // FileNotFoundException instead of yielding null.
        get
        {
            using Stream stream =
                typeof(DobotGlambotDefaults).GetTypeInfo().Assembly.GetManifestResourceStream(ResourceName)
                ?? throw new FileNotFoundException("Gömülü varsayılan Glambot tablosu bulunamadı.", ResourceName);
            using StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Parses a fresh read of Json on every call.
    /// </summary>
    public static RobotMovementTable CreateTable()
        => RobotMovementTable.FromJson(Json);
}
