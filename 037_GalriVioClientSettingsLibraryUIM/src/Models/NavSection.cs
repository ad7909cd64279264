/*
 * Groups a list of settings sub-page entries under one navigation label.
 */
using GalriVio.Client.SettingsLibrary.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

public record NavSection(string Label, List<SettingsSubPageInfo> Items);
