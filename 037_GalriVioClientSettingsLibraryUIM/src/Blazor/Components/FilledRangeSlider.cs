using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Range input whose track is filled up to the thumb. Reports each move through ValueChanged;
/// the owner holds the value.
/// </summary>
public class FilledRangeSlider : ComponentBase
{
    [Parameter] public double Min { get; set; }
    [Parameter] public double Max { get; set; } = 100;
    [Parameter] public double Step { get; set; } = 1;
    [Parameter] public double Value { get; set; }
    [Parameter] public EventCallback<double> ValueChanged { get; set; }

    /// <summary>Accessible name of the input.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>Filled share of the track in percent, 0 to 100.</summary>
    private double FillPercent =>
        Max > Min ? Math.Clamp((Value - Min) / (Max - Min) * 100d, 0d, 100d) : 0d;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        var fill = FillPercent.ToString("0.##", CultureInfo.InvariantCulture);
        __builder.OpenElement(0, "input");
        __builder.AddAttribute(1, "type", "range");
        __builder.AddAttribute(2, "class", "print-slider-input");
        __builder.AddAttribute(3, "min", Min.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(4, "max", Max.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(5, "step", Step.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(6, "value", Value.ToString(CultureInfo.InvariantCulture));
        __builder.AddAttribute(7, "aria-label", Label);
        __builder.AddAttribute(8, "style", $"background: linear-gradient(to right, var(--brand-primary-500) {fill}%, var(--neutral-200) {fill}%);");
        __builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        __builder.CloseElement();
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        // The browser sends the value with an invariant decimal point; an unreadable value is
        // ignored.
        if (!double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            return;

        Value = value;
        await ValueChanged.InvokeAsync(value);
    }
}
