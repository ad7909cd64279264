/*
 * Describes one pickable file format as three platform-specific type lists and turns them into the
 * MAUI FilePickerFileType that the file picker filters on. Spreadsheet is a ready-made instance
 * covering Excel and CSV files.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;

/// <summary>
/// Platform-bilinçli bir dosya formatı. MAUI'ın <see cref="FilePickerFileType"/> dictionary'sini
/// her uçta kopyalamak yerine, iOS dahil tek kez başvurulur.
/// </summary>
public sealed class PickerFormat
{
    /// <summary>
    /// Windows matches by file extension, Apple platforms by uniform type identifier and Android by
    /// MIME type; several CSV MIME variants are listed so that any of them matches.
    /// </summary>
    public static readonly PickerFormat Spreadsheet = new()
    {
        Name = "Spreadsheet",
        WindowsExtensions = [".xlsx", ".xls", ".csv"],
        AppleTypes =
        [
            "org.openxmlformats.spreadsheetml.sheet",
            "com.microsoft.excel.xls",
            "public.comma-separated-values-text"
        ],
        AndroidMimeTypes =
        [
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "application/vnd.ms-excel",
            "text/csv",
            "text/comma-separated-values",
            "application/csv"
        ]
    };

    public required string Name { get; init; }
    public required IReadOnlyList<string> WindowsExtensions { get; init; }
    public required IReadOnlyList<string> AppleTypes { get; init; }
    public required IReadOnlyList<string> AndroidMimeTypes { get; init; }

    /// <summary>
    /// iOS and MacCatalyst share the same AppleTypes list, and any DevicePlatform not listed here
    /// has no entry in the map.
    /// </summary>
    internal FilePickerFileType ToFilePickerFileType() => new(new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        [DevicePlatform.WinUI] = WindowsExtensions,
        [DevicePlatform.iOS] = AppleTypes,
        [DevicePlatform.MacCatalyst] = AppleTypes,
        [DevicePlatform.Android] = AndroidMimeTypes
    });
}
