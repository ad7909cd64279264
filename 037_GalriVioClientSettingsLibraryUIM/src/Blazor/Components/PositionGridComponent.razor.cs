/*
 * Renders a 3x3 grid of position buttons and an on/off switch with a text label, used to pick one
 * of nine positions or to turn the position off. In normal mode ActiveIndex is the state: -1 means
 * off and 0–8 select a cell, and both are reported through ActiveIndexChanged. OnParametersSet
 * remembers the last non-negative index, starting from DefaultOnIndex, so turning the switch back
 * on restores it. In Locked mode the grid is dimmed and inert, and the switch reports through
 * LockedOnChanged with LockedOn as its state.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

public class PositionGridComponent : ComponentBase
{
    /// <summary>
    /// -1 means off; 0–8 run row by row from top-left, as GetLabel's names show.
    /// </summary>
    [Parameter]
    public int ActiveIndex { get; set; } = -1;

    /// <summary>
    /// Position restored by the switch if no non-negative ActiveIndex has been seen yet; read only
    /// on the first parameter set.
    /// </summary>
    [Parameter]
    public int DefaultOnIndex { get; set; } = 4;

    [Parameter]
    public EventCallback<int> ActiveIndexChanged { get; set; }

    [Parameter]
    public bool Locked { get; set; } = false;

    [Parameter]
    public bool LockedOn { get; set; } = false;

    [Parameter]
    public EventCallback<bool> LockedOnChanged { get; set; }

    /// <summary>
    /// Null allows every cell; otherwise only the listed indexes are clickable, and the rest render
    /// disabled and faded.
    /// </summary>
    [Parameter]
    public int[]? AllowedIndexes { get; set; }

    [Inject]
    private SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// Index the switch sends when turned on; it holds 4 until the first OnParametersSet replaces
    /// it.
    /// </summary>
    private int _lastActiveIndex = 4;
    private bool _lastInit = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Locked decouples the switch from the grid. Example: Locked with ActiveIndex 3 shows no
        // active cell and a greyed grid, and the switch follows LockedOn.
        bool isOn = Locked ? LockedOn : ActiveIndex >= 0;
        bool gridDisabled = Locked || ActiveIndex < 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-wrapper");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pos-grid " + (gridDisabled ? "disabled" : ""));
        builder.AddAttribute(4, "style", Locked ? "opacity:0.4;pointer-events:none;" : "");
        // The cells reuse sequence numbers 5–9 on every iteration, the usual pattern for loops in
        // render-tree code.
        for (int cell = 0; cell < 9; cell++)
        {
            // Copies the loop variable so each click lambda captures its own cell index rather
            // than the shared counter.
            int idx = cell;
            bool allowed = IsAllowed(idx);
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "pos-cell " + (!Locked && ActiveIndex == idx ? "active" : ""));
            builder.AddAttribute(7, "disabled", !allowed);
            builder.AddAttribute(8, "style", allowed ? "" : "opacity:0.25;cursor:default;");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellClicked(idx)));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n    ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pos-label " + (isOn ? "" : "is-disabled"));
        builder.AddAttribute(13, "style", "position:relative;text-align:right;padding-right:10px;");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "style", "position:absolute;left:5px;top:50%;transform:translateY(-50%);display:inline-flex;width:26px;height:14px;");
        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "style", "position:relative;display:inline-block;width:26px;height:14px;cursor:pointer;");

        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "checkbox");
        builder.AddAttribute(20, "checked", isOn);
        builder.AddAttribute(21, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnToggle));
        builder.AddAttribute(22, "style", "opacity:0;width:0;height:0;position:absolute;");
        builder.CloseElement();

        builder.AddMarkupContent(23, "\r\n                ");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "style", "position:absolute;inset:0;background:" + (isOn ? "var(--purple-500)" : "var(--neutral-200)") + ";border-radius:7px;transition:background 200ms ease;");
        builder.CloseElement();

        builder.AddMarkupContent(26, "\r\n                ");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "style", "position:absolute;top:2px;left:" + (isOn ? "14px" : "2px") + ";width:10px;height:10px;background:#fff;border-radius:50%;transition:left 200ms ease;");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(29, "\r\n        ");
        // Locked shows On or Off. Otherwise it shows the position name, and -1 falls to GetLabel's
        // default arm, which is Off.
        builder.AddContent(30, Locked ? (isOn ? L10n["On"] : L10n["Off"]) : GetLabel(ActiveIndex));
        builder.CloseElement();

        builder.CloseElement();
    }

    private bool IsAllowed(int idx) => AllowedIndexes == null || System.Array.IndexOf(AllowedIndexes, idx) >= 0;

    /// <summary>
    /// The first call seeds the remembered index from DefaultOnIndex, and later non-negative values
    /// overwrite it, so switching off keeps it. Example: ActiveIndex 2, then -1, then switching on
    /// sends 2.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!_lastInit)
        {
            _lastActiveIndex = DefaultOnIndex;
            _lastInit = true;
        }
        if (ActiveIndex >= 0)
            _lastActiveIndex = ActiveIndex;
    }

    private async Task OnCellClicked(int idx)
    {
        // The guard holds even if the disabled styling fails to stop a click, keeping locked or
        // disallowed cells from reporting a change.
        if (Locked || !IsAllowed(idx)) return;
        await ActiveIndexChanged.InvokeAsync(idx);
    }

    private async Task OnToggle(ChangeEventArgs e)
    {
        // The checkbox change value is read as a bool; null is treated as off.
        bool isOn = (bool)(e.Value ?? false);

        if (Locked)
        {
            await LockedOnChanged.InvokeAsync(isOn);
            return;
        }

        // Off sends -1; on sends the remembered index.
        await ActiveIndexChanged.InvokeAsync(isOn ? _lastActiveIndex : -1);
    }

    private string GetLabel(int index) => index switch
    {
        0 => L10n["TopLeft"], 1 => L10n["Top"], 2 => L10n["TopRight"],
        3 => L10n["Left"], 4 => L10n["Center"], 5 => L10n["Right"],
        6 => L10n["BottomLeft"], 7 => L10n["Bottom"], 8 => L10n["BottomRight"],
        _ => L10n["Off"]
    };
}
