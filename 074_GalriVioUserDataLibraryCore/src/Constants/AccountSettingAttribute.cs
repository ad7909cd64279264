using GalriVio.BaseClassLibrary.Core.Settings;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Constants;

/// <summary>
/// Allowed once per field. ValueType is fixed at construction, while FileKind and Description are
/// optional named arguments.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public sealed class AccountSettingAttribute(SettingValueType valueType) : Attribute
{
    public SettingValueType ValueType { get; } = valueType;

    /// <summary>
    /// The file kind an Image/Video key applies to.
    /// </summary>
    public FileType FileKind { get; set; } = FileType.Image;

    /// <summary>
    /// Optional free text. It is null when not given.
    /// </summary>
    public string? Description { get; set; }
}
