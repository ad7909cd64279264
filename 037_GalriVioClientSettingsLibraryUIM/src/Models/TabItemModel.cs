/*
 * Describes one settings tab: its key, text, sort order, content, localization resource, an
 * optional condition for being active and the license features it needs. Content is given either
 * as a type to create or as a ready view. Each full constructor sets one of the two and leaves the
 * other null.
 */
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

public class TabItemModel
{
    public string TabKey { get; set; } = string.Empty;
    public string TabText { get; set; } = string.Empty;
    public Type ContentType { get; set; }
    public Microsoft.Maui.Controls.ContentView Content { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsSelected { get; set; }
    public int Order { get; set; }
    public string ResourceKey { get; set; }
    public string ResourceName { get; set; }
    /// <summary>
    /// True only when both resource fields are non-empty; a key with an empty name gives false.
    /// </summary>
    public bool UseLocalization => !string.IsNullOrEmpty(this.ResourceKey) && !string.IsNullOrEmpty(this.ResourceName);
    /// <summary>
    /// Null means the tab has no activation condition attached.
    /// </summary>
    public ISettingCondition? IsActiveCondition { get; set; } = null;
    public List<LicenseFeature> RequiredFeatures { get; set; } = new();

    public TabItemModel()
    {
    }

    public TabItemModel(string tabKey, string tabText, Type contentType, int order, string resourceKey, string resourceName, ISettingCondition? settingCondition = null, List<LicenseFeature>? requiredFeatures = null)
    {
        this.TabKey = tabKey;
        this.TabText = tabText;
        this.ContentType = contentType;
        this.Order = order;
        this.ResourceKey = resourceKey;
        this.ResourceName = resourceName;
        this.IsActiveCondition = settingCondition;
        // A null features list becomes an empty one, so RequiredFeatures is never null after this
        // constructor.
        this.RequiredFeatures = requiredFeatures ?? new List<LicenseFeature>();
    }

    public TabItemModel(string tabKey, string tabText, Microsoft.Maui.Controls.ContentView content, int order, string resourceKey, string resourceName, ISettingCondition? settingCondition = null, List<LicenseFeature>? requiredFeatures = null)
    {
        this.TabKey = tabKey;
        this.TabText = tabText;
        this.Content = content;
        this.Order = order;
        this.ResourceKey = resourceKey;
        this.ResourceName = resourceName;
        this.IsActiveCondition = settingCondition;
        this.RequiredFeatures = requiredFeatures ?? new List<LicenseFeature>();
    }

    public override string ToString()
    {
        // ContentType is null for tabs built from a view, so the type name is empty in that case.
        return $"TabItem: {this.TabText} ({this.TabKey}) - {this.ContentType?.Name}";
    }
}
