/*
 * Builds the word-portrait settings form by hand through a RenderTreeBuilder instead of Razor
 * markup. It renders a words textarea, a grouped font picker, tone-band and texture-base number
 * inputs, fill and gradient selectors, an optional linear-angle input and an editable color list.
 * Each control reads its current value from the inherited Settings object. The words textarea
 * hands its text to SetWordsAsync; every other handler writes into Settings or its ColorSetting
 * and then returns CommitAsync from the base panel, except that an unparsable angle skips the
 * commit. Which rows appear depends on FillType and GradientType at render time, so changing the
 * fill type reshapes the form on the next render.
 */
using System.Globalization;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI.Blazor.Components;

public class WordPortraitPropertiesPanel : WordPortraitPanelBase
{
    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position, because Blazor's diff
    /// matches elements by them. Loops therefore reuse the same numbers on every iteration, and any
    /// element added here needs a number that keeps the source order increasing without colliding
    /// with the existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Words
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "te-props-row");
        builder.AddAttribute(2, "style", "margin-top:6px;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "te-props-field");
        builder.OpenElement(5, "label");
        builder.AddContent(6, T("WordPortraitWords"));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n        ");
        builder.OpenElement(8, "textarea");
        builder.AddAttribute(9, "class", "te-props-input");
        builder.AddAttribute(10, "rows", "3");
        builder.AddAttribute(11, "style", "resize:vertical;");
        builder.AddAttribute(12, "placeholder", T("WordPortraitWordsPlaceholder"));
        builder.AddAttribute(13, "title", T("WordPortraitWordsHint"));
        // The DOM change event fires once the edit is committed, not on each keystroke. A null
        // value reaches SetWordsAsync as null.
        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => SetWordsAsync(e.Value?.ToString())));
        // The current text goes in as the textarea's child content rather than through a value
        // attribute.
        builder.AddContent(15, WordsText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");

        // Font
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "te-props-row");
        builder.AddAttribute(19, "style", "margin-top:6px;");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "te-props-field");
        builder.OpenElement(22, "label");
        builder.AddContent(23, L10n["Font"]);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n        ");
        builder.OpenElement(25, "select");
        builder.AddAttribute(26, "class", "te-props-select");
        builder.AddAttribute(27, "value", Settings.FontName);
        builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // A null value from the event keeps the font that is already selected.
            Settings.FontName = e.Value?.ToString() ?? Settings.FontName;
            return CommitAsync();
        }));
        // Each family becomes an optgroup with its fonts as options. Sequence numbers 29–34 repeat
        // for every family and font.
        foreach (var family in WordPortraitFontCatalog.Families)
        {
            builder.OpenElement(29, "optgroup");
            builder.AddAttribute(30, "label", family.Name);
            builder.AddAttribute(31, "title", family.Description);
            foreach (string font in family.Fonts)
            {
                builder.OpenElement(32, "option");
                builder.AddAttribute(33, "value", font);
                builder.AddContent(34, FontLabel(font));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n");

        // Tone bands and texture base
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "te-props-row");
        builder.AddAttribute(38, "style", "margin-top:6px;");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "te-props-field");
        builder.AddAttribute(41, "title", T("WordPortraitToneBandsHint"));
        builder.OpenElement(42, "label");
        builder.AddAttribute(43, "title", T("WordPortraitToneBandsHint"));
        builder.AddContent(44, T("WordPortraitToneBands"));
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n        ");
        builder.OpenElement(46, "input");
        builder.AddAttribute(47, "type", "number");
        builder.AddAttribute(48, "min", "1");
        builder.AddAttribute(49, "max", 12);
        builder.AddAttribute(50, "title", T("WordPortraitToneBandsHint"));
        // An unset value is shown as 5, the same default the handler falls back to.
        builder.AddAttribute(51, "value", (Settings.ToneBands ?? 5).ToString());
        builder.AddAttribute(52, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // Parsed input is clamped into 1–12 and anything unparsable becomes 5. For example,
            // "20" gives 12, "0" gives 1 and "abc" gives 5.
            Settings.ToneBands = int.TryParse(e.Value?.ToString(), out int bands) ? Math.Clamp(bands, 1, 12) : 5;
            return CommitAsync();
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(53, "\n    ");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "te-props-field");
        builder.AddAttribute(56, "title", T("WordPortraitTextureBaseHint"));
        builder.OpenElement(57, "label");
        builder.AddAttribute(58, "title", T("WordPortraitTextureBaseHint"));
        builder.AddContent(59, T("WordPortraitTextureBase"));
        builder.CloseElement();
        builder.AddMarkupContent(60, "\n        ");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "type", "number");
        builder.AddAttribute(63, "min", "0");
        builder.AddAttribute(64, "max", "0.9");
        builder.AddAttribute(65, "step", "0.01");
        builder.AddAttribute(66, "title", T("WordPortraitTextureBaseHint"));
        // Invariant culture keeps the decimal point a dot, so the number input can read the value
        // back whatever the UI locale is.
        builder.AddAttribute(67, "value", (Settings.TextureBase ?? 0.3).ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // Parsing also uses invariant culture, then clamps into 0–0.9 and falls back to 0.3.
            // For example, "1.5" gives 0.9, "-0.2" gives 0 and "" gives 0.3.
            Settings.TextureBase = double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double texture)
                ? Math.Clamp(texture, 0d, 0.9)
                : 0.3;
            return CommitAsync();
        }));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Fill type and gradient type
        WordPortraitColorSetting cset = Settings.ColorSetting;
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "te-props-row");
        builder.AddAttribute(71, "style", "margin-top:6px;");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "te-props-field");
        builder.AddAttribute(74, "title", T("WordPortraitFillTypeHint"));
        builder.OpenElement(75, "label");
        builder.AddAttribute(76, "title", T("WordPortraitFillTypeHint"));
        builder.AddContent(77, T("WordPortraitFillType"));
        builder.CloseElement();
        builder.AddMarkupContent(78, "\n        ");
        builder.OpenElement(79, "select");
        builder.AddAttribute(80, "class", "te-props-select");
        builder.AddAttribute(81, "title", T("WordPortraitFillTypeHint"));
        builder.AddAttribute(82, "value", cset.FillType.ToString());
        builder.AddAttribute(83, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // If parsing fails, the fill type stays unchanged, but CommitAsync still runs.
            if (Enum.TryParse(e.Value?.ToString(), out WordPortraitFillType fillType))
            {
                cset.FillType = fillType;
            }
            return CommitAsync();
        }));
        foreach (WordPortraitFillType fillType in Enum.GetValues<WordPortraitFillType>())
        {
            builder.OpenElement(84, "option");
            builder.AddAttribute(85, "value", fillType.ToString());
            // The label key comes from the enum name: a member named Gradient looks up
            // "WordPortraitFillGradient".
            builder.AddContent(86, T("WordPortraitFill" + fillType.ToString()));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // The gradient-type selector shares the fill-type row and is rendered only for gradient
        // fills.
        if (cset.FillType == WordPortraitFillType.Gradient)
        {
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "te-props-field");
            builder.AddAttribute(89, "title", T("WordPortraitGradientTypeHint"));
            builder.OpenElement(90, "label");
            builder.AddAttribute(91, "title", T("WordPortraitGradientTypeHint"));
            builder.AddContent(92, L10n["GradientType"]);
            builder.CloseElement();
            builder.AddMarkupContent(93, "\n            ");
            builder.OpenElement(94, "select");
            builder.AddAttribute(95, "class", "te-props-select");
            builder.AddAttribute(96, "value", cset.GradientType.ToString());
            builder.AddAttribute(97, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                if (Enum.TryParse(e.Value?.ToString(), out WordPortraitGradientType gradientType))
                {
                    cset.GradientType = gradientType;
                }
                return CommitAsync();
            }));
            foreach (WordPortraitGradientType gradientType in Enum.GetValues<WordPortraitGradientType>())
            {
                builder.OpenElement(98, "option");
                builder.AddAttribute(99, "value", gradientType.ToString());
                // The key is formed the same way, so a Linear member looks up "GradientLinear".
                builder.AddContent(100, L10n["Gradient" + gradientType.ToString()]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Linear gradient angle
        if (cset.FillType == WordPortraitFillType.Gradient && cset.GradientType == WordPortraitGradientType.Linear)
        {
            builder.OpenElement(101, "div");
            builder.AddAttribute(102, "class", "te-props-row");
            builder.AddAttribute(103, "style", "margin-top:6px;");
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "te-props-field");
            builder.AddAttribute(106, "title", T("WordPortraitAngleHint"));
            builder.OpenElement(107, "label");
            builder.AddAttribute(108, "title", T("WordPortraitAngleHint"));
            builder.AddContent(109, L10n["Angle"]);
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n            ");
            builder.OpenElement(111, "input");
            builder.AddAttribute(112, "type", "number");
            builder.AddAttribute(113, "min", "0");
            builder.AddAttribute(114, "max", "360");
            builder.AddAttribute(115, "value", cset.LinearGradientAngle);
            // This input uses oninput, so it commits on every keystroke rather than on blur.
            builder.AddAttribute(116, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                // Empty or partial input, such as a cleared field, returns a completed task
                // without storing or committing anything.
                if (int.TryParse(e.Value?.ToString(), out int angle))
                {
                    cset.LinearGradientAngle = angle;
                    return CommitAsync();
                }
                return Task.CompletedTask;
            }));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Colors
        if (cset.FillType != WordPortraitFillType.Original)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "te-props-field");
            builder.AddAttribute(119, "style", "margin-top:6px;");
            builder.AddAttribute(120, "title", T("WordPortraitColorsHint"));
            builder.OpenElement(121, "label");
            builder.AddAttribute(122, "title", T("WordPortraitColorsHint"));
            builder.AddContent(123, T("WordPortraitColors"));
            builder.AddContent(124, " (");
            // The count is shown against 8, the same limit the add button checks below.
            builder.AddContent(125, cset.Colors.Count);
            builder.AddContent(126, "/8)");
            builder.CloseElement();
            builder.AddMarkupContent(127, "\n        ");
            builder.OpenElement(128, "div");
            // Whatever string ColorPreview returns is put directly into the CSS background of the
            // preview strip.
            builder.AddAttribute(129, "style", "height:14px;border-radius:4px;margin-bottom:5px;border:1px solid rgba(0,0,0,0.15);background:" + ColorPreview() + ";");
            builder.CloseElement();
            builder.AddMarkupContent(130, "\n        ");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "style", "display:flex;flex-wrap:wrap;gap:4px;align-items:center;");
            for (int i = 0; i < cset.Colors.Count; i++)
            {
                // The copy gives each closure its own index. Capturing the loop variable itself
                // would leave every handler with the value it has after the loop ends.
                int idx = i;
                builder.OpenElement(133, "span");
                builder.AddAttribute(134, "style", "display:inline-flex;align-items:center;gap:2px;");
                builder.OpenElement(135, "input");
                builder.AddAttribute(136, "type", "color");
                builder.AddAttribute(137, "style", "width:34px;");
                builder.AddAttribute(138, "value", cset.Colors[idx]);
                builder.AddAttribute(139, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
                {
                    // A null value from the picker stores black.
                    cset.Colors[idx] = e.Value?.ToString() ?? "#000000";
                    return CommitAsync();
                }));
                builder.CloseElement();
                // The delete button appears only while more than one color exists, so the list
                // cannot be emptied from this UI.
                if (cset.Colors.Count > 1)
                {
                    builder.OpenElement(140, "button");
                    builder.AddAttribute(141, "type", "button");
                    builder.AddAttribute(142, "class", "te-layer-btn");
                    builder.AddAttribute(143, "title", L10n["Delete"]);
                    builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Removing an entry shifts later colors down one place. The re-render that
                        // follows rebuilds the buttons with their new indices.
                        cset.Colors.RemoveAt(idx);
                        return CommitAsync();
                    }));
                    builder.AddMarkupContent(145, "×");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The add button is hidden once eight colors exist.
            if (cset.Colors.Count < 8)
            {
                builder.OpenElement(146, "button");
                builder.AddAttribute(147, "type", "button");
                builder.AddAttribute(148, "class", "te-layer-btn");
                builder.AddAttribute(149, "title", L10n["Add"]);
                builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Each new entry starts as white.
                    cset.Colors.Add("#FFFFFF");
                    return CommitAsync();
                }));
                builder.AddContent(151, "+");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
