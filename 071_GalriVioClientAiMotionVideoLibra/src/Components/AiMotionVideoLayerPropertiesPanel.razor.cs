/*
 * Edits which effect video a layer uses by storing its cloud id in the layer's settings JSON. Each
 * parameter set re-reads the assigned id and rebuilds the options from the service's current-event
 * video collection. Changes to that collection rebuild the options again. Picking an option writes
 * new JSON and returns it to the parent through SettingsJsonChanged. The subscription made in
 * OnInitialized is removed in Dispose.
 */
using GalriVio.Client.AiMotionVideoLibrary.Models;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using System.Collections.Specialized;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// アニメーション動画レイヤのプロパティパネル。
/// このレイヤに割り当てるエフェクト動画を、現在のイベントの
/// エフェクト動画一覧から選ぶ。
/// </summary>
public partial class AiMotionVideoLayerPropertiesPanel : ComponentBase, IDisposable
{
    /// <summary>現在の設定 JSON（レイヤ SettingsJson）。</summary>
    [Parameter] public string? SettingsJson { get; set; }

    /// <summary>設定 JSON の変更通知（戻り値で新しい設定を伝える）。</summary>
    [Parameter] public EventCallback<string> SettingsJsonChanged { get; set; }

    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private AiMotionVideoService Motions { get; set; } = default!;

    /// <summary>
    /// 選択肢。値はエフェクト動画の CloudId、表示名は動画の表示ラベル。
    /// </summary>
    private List<(string Value, string DisplayName)> _options = [];

    /// <summary>割り当て中の CloudId（未割当なら null）。SettingsJson から導く。</summary>
    private string? _assigned;

    /// <summary>割り当て中の動画が候補一覧に無い（削除済みなど）場合 true。</summary>
    private bool IsMissing =>
        _assigned is not null && !_options.Any(o => o.Value == _assigned);

    protected override void OnInitialized()
    {
        Motions.AiMotionVideosOfCurrentEvent.CollectionChanged += OnEffectsChanged;
    }

    /// <summary>
    /// SettingsJson が変わるたびに、割り当て中の動画と選択肢を導き直す。
    /// </summary>
    protected override void OnParametersSet()
    {
        // Derived again from SettingsJson on each parameter set, so a change the parent makes to
        // the JSON replaces any earlier local value.
        _assigned = AiMotionVideoLayerSettings.ReadEffectCloudId(SettingsJson);
        _options = BuildOptions();
    }

    /// <summary>エフェクト動画リストから選択肢を作る。CloudId 未付与のものは対象外。</summary>
    private List<(string Value, string DisplayName)> BuildOptions()
    {
        // Drops entries with no AiMotionVideo or a blank CloudId, so Select reads CloudId and Name
        // only on entries that passed. A blank Title falls back to Name, then to an empty string:
        // Title " " with Name "Intro" gives "Intro".
        return Motions.AiMotionVideosOfCurrentEvent.ToList()
            .Where(x => !string.IsNullOrWhiteSpace(x.AiMotionVideo?.CloudId))
            .Select(x => (
                x.AiMotionVideo.CloudId,
                !string.IsNullOrWhiteSpace(x.Title) ? x.Title : (x.AiMotionVideo.Name ?? string.Empty)))
            .ToList();
    }

    /// <summary>選択変更。戻り値で新しい設定 JSON を親へ伝える。</summary>
    private Task OnEffectChangedAsync(ChangeEventArgs e)
    {
        var json = AiMotionVideoLayerSettings.WriteEffectCloudId(SettingsJson, e.Value?.ToString());
        // Read back from the JSON just written, so the local state matches what the parent
        // receives.
        _assigned = AiMotionVideoLayerSettings.ReadEffectCloudId(json);
        return SettingsJsonChanged.InvokeAsync(json);
    }

    /// <summary>動画の並び順・件数が変わったら選択肢の表示ラベルを引き直す。</summary>
    private void OnEffectsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Rebuilds the options and re-renders on the component's dispatcher.
        InvokeAsync(() =>
        {
            _options = BuildOptions();
            StateHasChanged();
        });
    }

    private string T(string key) => L10n.Text(key, "AiMotionVideo");

    public void Dispose()
    {
        Motions.AiMotionVideosOfCurrentEvent.CollectionChanged -= OnEffectsChanged;
    }
}
