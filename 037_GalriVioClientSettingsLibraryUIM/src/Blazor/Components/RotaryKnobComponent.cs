/*
 * Draws a rotated round knob with a pointer and shows the current number beside it. Wheel and
 * arrow-key input both go through MoveAsync, which clamps the new value to Min..Max, stores it and
 * raises ValueChanged. The owner supplies the value again through the Value parameter on its next
 * render, so no other state is kept between renders.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Round knob for a whole-number value between Min and Max: the pointer turns from -135° (Min) to
/// +135° (Max). The wheel and the arrow keys move it by Step; each move is reported through
/// ValueChanged and the owner holds the value.
/// </summary>
public class RotaryKnobComponent : ComponentBase
{
    /// <summary>
    /// A Value outside Min..Max still draws, because Angle clamps the pointer to its end positions,
    /// while aria-valuenow and the label show the raw number.
    /// </summary>
    [Parameter] public int Value { get; set; }
    [Parameter] public int Min { get; set; }
    [Parameter] public int Max { get; set; } = 100;
    [Parameter] public int Step { get; set; } = 1;
    [Parameter] public EventCallback<int> ValueChanged { get; set; }

    /// <summary>Diameter of the knob in CSS pixels.</summary>
    [Parameter] public int SizePx { get; set; } = 64;

    /// <summary>Pointer angle in degrees, -135 at Min to +135 at Max.</summary>
    private double Angle =>
        Max > Min ? -135d + Math.Clamp((Value - (double)Min) / (Max - Min), 0d, 1d) * 270d : 0d;

    /// <summary>
    /// The transform rotates the whole circle, so the pointer span inside turns with it, while the
    /// value span opens after the circle closes and stays upright.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        var size = SizePx.ToString(CultureInfo.InvariantCulture);
        // For example, with Min 0, Max 100 and Value 25 the angle is -135 + 0.25 × 270 = -67.5.
        var angle = Angle.ToString("0.##", CultureInfo.InvariantCulture);
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rotary-knob");
        __builder.AddAttribute(2, "role", "slider");
        __builder.AddAttribute(3, "tabindex", "0");
        __builder.AddAttribute(4, "aria-valuemin", Min.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(5, "aria-valuemax", Max.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(6, "aria-valuenow", Value.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(7, "style", $"position:relative;width:{size}px;height:{size}px;border-radius:50%;background:var(--neutral-100);border:2px solid var(--neutral-300);transform:rotate({angle}deg);");
        __builder.AddAttribute(8, "onwheel", EventCallback.Factory.Create<WheelEventArgs>(this, OnWheel));
        __builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "rotary-knob-pointer");
        __builder.AddAttribute(12, "style", "position:absolute;left:calc(50% - 2px);top:8%;width:4px;height:30%;border-radius:2px;background:var(--brand-primary-500);");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "rotary-knob-value");
        __builder.AddContent(15, Value.ToString(CultureInfo.InvariantCulture));
        __builder.CloseElement();
    }

    // Wheel up turns right.
    private Task OnWheel(WheelEventArgs e) => e.DeltaY == 0 ? Task.CompletedTask : MoveAsync(e.DeltaY < 0 ? 1 : -1);

    /// <summary>
    /// Up and Right both step up, and Down and Left both step down; any other key leaves the value
    /// unchanged.
    /// </summary>
    private Task OnKeyDown(KeyboardEventArgs e) => e.Key switch
    {
        "ArrowUp" or "ArrowRight" => MoveAsync(1),
        "ArrowDown" or "ArrowLeft" => MoveAsync(-1),
        _ => Task.CompletedTask,
    };

    private async Task MoveAsync(int steps)
    {
        // A Step below 1 counts as 1. For example, with Value 98, Step 5 and Max 100 the result is
        // 100 rather than 103.
        var value = Math.Clamp(Value + steps * Math.Max(1, Step), Min, Max);
        // At a bound the clamped value equals Value, so no event is raised.
        if (value == Value) return;
        // The value is set locally so the knob redraws at once, before the owner answers.
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }
}
