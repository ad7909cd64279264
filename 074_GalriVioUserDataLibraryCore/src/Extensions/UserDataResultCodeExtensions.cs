/*
 * Turns a result code into a message from the assembly's embedded ResultMessages resources, using
 * the enum member name as key and the given or current UI culture, falling back to the member name
 * when the entry is missing or empty.
 */
using System.Globalization;
using System.Resources;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.UserDataLibrary.Core.Extensions;

public static class UserDataResultCodeExtensions
{
    private static string AssemblyName => typeof(UserDataResultCodeExtensions).Assembly.GetName().Name ?? string.Empty;

    /// <summary>
    /// The resource base name is built from the assembly name, so renaming the assembly or moving
    /// the resource file changes which resources are found.
    /// </summary>
    private static readonly ResourceManager ResourceManager =
        new($"{AssemblyName}.Resources.ResultMessages", typeof(UserDataResultCodeExtensions).Assembly);

    public static string ToLocalizedString(this UserDataResultCode code, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentUICulture;
        var value = ResourceManager.GetString(code.ToString(), culture);
        return string.IsNullOrEmpty(value) ? code.ToString() : value;
    }
}
