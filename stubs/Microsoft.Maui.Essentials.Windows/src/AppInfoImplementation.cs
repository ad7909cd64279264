// Stands in for MAUI Essentials' Windows AppInfo of an unpackaged app: read from the entry assembly.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Essentials.Windows;

sealed class AppInfoImplementation : IAppInfo
{
    public AppInfoImplementation()
    {
        var entry = Assembly.GetEntryAssembly() ?? typeof(AppInfoImplementation).Assembly;
        var name = entry.GetName();
        PackageName = name.Name ?? string.Empty;
        Name = entry.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
            ?? entry.GetCustomAttribute<AssemblyProductAttribute>()?.Product
            ?? PackageName;
        var fileVersion = entry.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        VersionString = entry.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? fileVersion
            ?? name.Version?.ToString()
            ?? "1.0.0";
        var numeric = new string(VersionString.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()).Trim('.');
        Version = Version.TryParse(numeric.Contains('.') ? numeric : numeric + ".0", out var v) ? v : name.Version ?? new Version(1, 0);
        BuildString = Version.TryParse(fileVersion, out var file) ? Math.Max(file.Build, 0).ToString() : Math.Max(Version.Build, 0).ToString();
    }

    public string PackageName { get; }
    public string Name { get; }
    public string VersionString { get; }
    public Version Version { get; }
    public string BuildString { get; }
    /// <summary>
    /// Always Light here; MAUI's Windows AppInfo follows the app's theme and can give Dark.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// Does nothing here; MAUI's Windows AppInfo opens Windows Settings.
    /// </summary>
    public void ShowSettingsUI() { }
}
