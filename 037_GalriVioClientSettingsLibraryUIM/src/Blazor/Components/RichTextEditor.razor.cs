/*
 * Renders a browser-side rich text editor as a Blazor component: a toolbar, an optional subject
 * input, pop-up colour and link panels, and a contenteditable area. All editing happens in the DOM
 * through scripts passed to "eval" over IJSRuntime. The incoming Value is written into the
 * editable div once, after the first render. Every toolbar command, colour change, link change or
 * loss of focus then reads the div's innerHTML back into Value and raises ValueChanged. The colour
 * and link panels share a selection range stored on the editor element as _savedRange. Once
 * Dispose runs, the _disposed flag turns later script calls into no-ops.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Implements IDisposable only to set a flag that the JS helpers check before each call.
/// </summary>
public class RichTextEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// Gives each instance its own element id: "rte-" followed by 32 hex digits. Every script looks
    /// up its editor by this id, so several editors on one page do not touch each other's content.
    /// </summary>
    private readonly string _editorId = $"rte-{Guid.NewGuid():N}";

    /// <summary>
    /// Every DOM operation in this class goes through the JavaScript "eval" function with a
    /// generated script string.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.SettingsL10n L10n { get; set; } = null!;

    /// <summary>
    /// Holds the editor's HTML. It is pushed into the DOM only on first render and is overwritten
    /// from innerHTML whenever ReadContent runs.
    /// </summary>
    [Parameter] public string Value { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public string Placeholder { get; set; } = string.Empty;
    /// <summary>
    /// A bound callback decides whether the subject row is rendered at all; without one,
    /// SubjectValue and SubjectPlaceholder are ignored.
    /// </summary>
    [Parameter] public EventCallback<string> SubjectValueChanged { get; set; }
    [Parameter] public string SubjectValue { get; set; } = string.Empty;
    [Parameter] public string SubjectPlaceholder { get; set; } = string.Empty;
    [Parameter] public string HintText { get; set; } = string.Empty;
    /// <summary>
    /// Sets the minimum height of the editable area at 24 pixels per row, so the default of 6 gives
    /// 144px.
    /// </summary>
    [Parameter] public int Rows { get; set; } = 6;

    /// <summary>
    /// These flags mirror document.queryCommandState for the current selection and only control the
    /// "active" class on the toolbar buttons.
    /// </summary>
    private bool IsBold;
    private bool IsItalic;
    private bool IsUnderline;
    private bool _showColorPicker;
    /// <summary>
    /// This is the colour shown under the "A" button and used by the picker; QueryToolbarState
    /// overwrites it with the colour at the caret.
    /// </summary>
    private string _selectedColor = "#F43F5E";
    /// <summary>
    /// Snapshot of _selectedColor taken when the picker opens; CloseAndApplyColor compares against
    /// it to decide whether anything changed.
    /// </summary>
    private string _colorWhenOpened = "";
    /// <summary>
    /// Set by any explicit choice (swatch, native picker, valid hex) so that closing the picker
    /// does not apply the colour a second time.
    /// </summary>
    private bool _colorAppliedDuringSession;
    /// <summary>
    /// Once true, JsEval and JsEval&lt;T&gt; return without calling into JavaScript.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// The link panel and the colour picker are mutually exclusive; opening one clears the other's
    /// flag.
    /// </summary>
    private bool _showLinkPanel;
    private string _linkUrl = "";
    /// <summary>
    /// True when the caret sat inside an existing anchor when the link panel opened; it adds the
    /// Remove button.
    /// </summary>
    private bool _hasExistingLink;

    /// <summary>
    /// Fixed swatch palette in uppercase hex. A selected colour outside this list counts as custom
    /// and highlights the colour-input swatch instead.
    /// </summary>
    private static readonly string[] _colors =
        ["#000000", "#374151", "#6B7280", "#EF4444", "#F43F5E", "#F97316", "#EAB308", "#22C55E", "#3B82F6", "#8B5CF6"];

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match elements across renders;
    /// conditional blocks keep their own ranges, so showing or hiding a panel does not renumber the
    /// editable div.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rich-text-editor");
        builder.AddAttribute(2, "style", "position:relative;");

        // The subject input renders only when the parent bound SubjectValueChanged.
        if (SubjectValueChanged.HasDelegate)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "email-subject-row");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "type", "text");
            builder.AddAttribute(7, "class", "email-subject-input");
            builder.AddAttribute(8, "placeholder", SubjectPlaceholder);
            builder.AddAttribute(9, "value", SubjectValue);
            // onchange fires when the input commits its value, not on every keystroke, so the
            // parent sees one update per edit.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSubjectChanged));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Toolbar
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "editor-toolbar");

        builder.OpenElement(13, "button");
        // The trailing "active" class comes from the last QueryToolbarState result, not from the
        // button's own click history.
        builder.AddAttribute(14, "class", "toolbar-btn " + (IsBold ? "active" : ""));
        builder.AddAttribute(15, "title", L10n["Bold"]);
        // Cancelling mousedown keeps focus and the text selection inside the contenteditable area,
        // so execCommand acts on what the user selected; every toolbar button repeats this.
        builder.AddEventPreventDefaultAttribute(16, "onmousedown", true);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBold));
        builder.AddMarkupContent(18, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"3\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M6 4h8a4 4 0 0 1 4 4 4 4 0 0 1-4 4H6z\"></path>\r\n                <path d=\"M6 12h9a4 4 0 0 1 4 4 4 4 0 0 1-4 4H6z\"></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        \r\n        ");

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "toolbar-btn " + (IsItalic ? "active" : ""));
        builder.AddAttribute(22, "title", L10n["Italic"]);
        builder.AddEventPreventDefaultAttribute(23, "onmousedown", true);
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnItalic));
        builder.AddMarkupContent(25, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"19\" y1=\"4\" x2=\"10\" y2=\"4\"></line><line x1=\"14\" y1=\"20\" x2=\"5\" y2=\"20\"></line><line x1=\"15\" y1=\"4\" x2=\"9\" y2=\"20\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n        \r\n        ");

        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "class", "toolbar-btn " + (IsUnderline ? "active" : ""));
        builder.AddAttribute(29, "title", L10n["Underline"]);
        builder.AddEventPreventDefaultAttribute(30, "onmousedown", true);
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUnderline));
        builder.AddMarkupContent(32, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M6 3v7a6 6 0 0 0 6 6 6 6 0 0 0 6-6V3\"></path><line x1=\"4\" y1=\"21\" x2=\"20\" y2=\"21\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n\r\n        <span class=\"toolbar-divider\"></span>\r\n\r\n        \r\n        ");

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "toolbar-btn");
        builder.AddAttribute(36, "title", L10n["TextColor"]);
        builder.AddEventPreventDefaultAttribute(37, "onmousedown", true);
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleColorPicker));
        builder.AddMarkupContent(39, "<span style=\"width:16px;height:16px;display:inline-flex;align-items:center;justify-content:center;font-weight:700;font-size:14px;color:var(--neutral-700);\">A</span>\r\n            ");
        builder.OpenElement(40, "span");
        // The small bar under the "A" previews _selectedColor, so it changes whenever the picker
        // or a caret query updates that field.
        builder.AddAttribute(41, "style", "display:block;width:14px;height:3px;background:" + _selectedColor + ";border-radius:1px;margin-top:1px;");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n\r\n        <span class=\"toolbar-divider\"></span>\r\n\r\n        \r\n        ");

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "class", "toolbar-btn");
        builder.AddAttribute(45, "title", L10n["AlignLeft"]);
        builder.AddEventPreventDefaultAttribute(46, "onmousedown", true);
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAlignLeft));
        builder.AddMarkupContent(48, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"17\" y1=\"10\" x2=\"3\" y2=\"10\"></line><line x1=\"21\" y1=\"6\" x2=\"3\" y2=\"6\"></line><line x1=\"21\" y1=\"14\" x2=\"3\" y2=\"14\"></line><line x1=\"17\" y1=\"18\" x2=\"3\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n        \r\n        ");

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "toolbar-btn");
        builder.AddAttribute(52, "title", L10n["AlignCenter"]);
        builder.AddEventPreventDefaultAttribute(53, "onmousedown", true);
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAlignCenter));
        builder.AddMarkupContent(55, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"18\" y1=\"10\" x2=\"6\" y2=\"10\"></line><line x1=\"21\" y1=\"6\" x2=\"3\" y2=\"6\"></line><line x1=\"21\" y1=\"14\" x2=\"3\" y2=\"14\"></line><line x1=\"18\" y1=\"18\" x2=\"6\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n        \r\n        ");

        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "class", "toolbar-btn");
        builder.AddAttribute(59, "title", L10n["AlignRight"]);
        builder.AddEventPreventDefaultAttribute(60, "onmousedown", true);
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAlignRight));
        builder.AddMarkupContent(62, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"21\" y1=\"6\" x2=\"3\" y2=\"6\"></line><line x1=\"21\" y1=\"10\" x2=\"7\" y2=\"10\"></line><line x1=\"21\" y1=\"14\" x2=\"3\" y2=\"14\"></line><line x1=\"21\" y1=\"18\" x2=\"7\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n        \r\n        ");

        builder.OpenElement(64, "button");
        builder.AddAttribute(65, "class", "toolbar-btn");
        builder.AddAttribute(66, "title", L10n["BulletList"]);
        builder.AddEventPreventDefaultAttribute(67, "onmousedown", true);
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBulletList));
        builder.AddMarkupContent(69, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><line x1=\"8\" y1=\"6\" x2=\"21\" y2=\"6\"></line><line x1=\"8\" y1=\"12\" x2=\"21\" y2=\"12\"></line><line x1=\"8\" y1=\"18\" x2=\"21\" y2=\"18\"></line>\r\n                <line x1=\"3\" y1=\"6\" x2=\"3.01\" y2=\"6\"></line><line x1=\"3\" y1=\"12\" x2=\"3.01\" y2=\"12\"></line><line x1=\"3\" y1=\"18\" x2=\"3.01\" y2=\"18\"></line></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n        \r\n        ");

        builder.OpenElement(71, "button");
        builder.AddAttribute(72, "class", "toolbar-btn");
        builder.AddAttribute(73, "title", L10n["InsertLink"]);
        builder.AddEventPreventDefaultAttribute(74, "onmousedown", true);
        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLinkPanel));
        builder.AddMarkupContent(76, "<svg width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M10 13a5 5 0 007.54.54l3-3a5 5 0 00-7.07-7.07l-1.72 1.71\"></path>\r\n                <path d=\"M14 11a5 5 0 00-7.54-.54l-3 3a5 5 0 007.07 7.07l1.71-1.71\"></path></svg>");
        builder.CloseElement();
        builder.CloseElement();

        // Color picker panel
        if (_showColorPicker)
        {
            builder.OpenElement(77, "div");
            // This invisible full-screen layer sits under the panel and catches clicks outside it;
            // such a click closes the picker through CloseAndApplyColor.
            builder.AddAttribute(78, "style", "position:fixed;inset:0;z-index:9998;");
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAndApplyColor));
            builder.CloseElement();

            builder.OpenElement(80, "div");
            // Putting the panel at z-index 9999, one above the overlay, keeps its own controls
            // clickable.
            builder.AddAttribute(81, "style", "padding:8px;border-bottom:1px solid var(--neutral-200);display:flex;gap:6px;flex-wrap:wrap;align-items:center;position:relative;z-index:9999;background:white;");
            foreach (var color in _colors)
            {
                // Each loop iteration reuses the same sequence numbers, which is how Blazor
                // expects repeated content to be emitted.
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "style", "width:24px;height:24px;border-radius:4px;border:2px solid " + (color == _selectedColor ? "var(--purple-500)" : "transparent") + ";background:" + color + ";cursor:pointer;padding:0;");
                builder.AddEventPreventDefaultAttribute(84, "onmousedown", true);
                // The lambda captures this iteration's colour, so each swatch applies its own
                // value and closes the picker.
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApplyColorAndClose(color)));
                builder.CloseElement();
            }
            builder.AddMarkupContent(86, "<span class=\"toolbar-divider\"></span>\r\n            ");

            // IndexOf compares strings exactly, so only a colour spelled exactly like a palette
            // entry counts as a palette colour.
            var isCustomColor = Array.IndexOf(_colors, _selectedColor) < 0;
            builder.OpenElement(87, "label");
            builder.AddAttribute(88, "style", "width:24px;height:24px;border-radius:4px;border:2px solid " + (isCustomColor ? "var(--purple-500)" : "transparent") + ";background:" + _selectedColor + ";cursor:pointer;padding:0;display:block;position:relative;overflow:hidden;");
            builder.OpenElement(89, "input");
            builder.AddAttribute(90, "type", "color");
            builder.AddAttribute(91, "value", _selectedColor);
            builder.AddAttribute(92, "style", "position:absolute;inset:0;opacity:0;cursor:pointer;width:100%;height:100%;");
            // The native colour input is stacked invisibly over the swatch; its change event
            // applies the colour but leaves the picker open.
            builder.AddAttribute(93, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNativeColorConfirmed));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n            ");

            builder.OpenElement(95, "input");
            builder.AddAttribute(96, "type", "text");
            builder.AddAttribute(97, "value", _selectedColor);
            // Seven characters allows "#" plus six hex digits; OnHexInputChanged applies only
            // values of exactly that length.
            builder.AddAttribute(98, "maxlength", "7");
            builder.AddAttribute(99, "style", "width:72px;height:24px;border:1px solid var(--neutral-200);border-radius:4px;padding:0 6px;font-size:12px;font-family:monospace;color:var(--neutral-700);text-transform:uppercase;");
            builder.AddAttribute(100, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHexInputChanged));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Link panel
        if (_showLinkPanel)
        {
            builder.OpenElement(101, "div");
            // Same outside-click overlay as the colour picker, but clicking it discards the typed
            // URL without changing the document.
            builder.AddAttribute(102, "style", "position:fixed;inset:0;z-index:9998;");
            builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLinkPanel));
            builder.CloseElement();
            builder.AddMarkupContent(104, "\r\n        ");

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "style", "padding:8px 12px;border-bottom:1px solid var(--neutral-200);display:flex;gap:8px;align-items:center;position:relative;z-index:9999;background:white;");
            builder.OpenElement(107, "input");
            builder.AddAttribute(108, "type", "url");
            builder.AddAttribute(109, "placeholder", L10n["EnterUrl"]);
            builder.AddAttribute(110, "style", "flex:1;height:32px;border:1px solid var(--neutral-200);border-radius:6px;padding:0 10px;font-size:13px;color:var(--neutral-700);outline:none;");
            builder.AddAttribute(111, "value", BindConverter.FormatValue(_linkUrl));
            // The binder writes the input's text into _linkUrl on change, and the
            // updates-attribute call keeps the rendered value in sync with that field.
            builder.AddAttribute(112, "onchange", EventCallback.Factory.CreateBinder(this, value => _linkUrl = value!, _linkUrl));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n            ");

            builder.OpenElement(114, "button");
            builder.AddAttribute(115, "style", "height:32px;padding:0 14px;background:var(--brand-primary-500);color:white;border:none;border-radius:6px;font-size:13px;font-weight:500;cursor:pointer;");
            // This button does not cancel mousedown, so focus leaves the editor; ApplyLink
            // recovers the target by restoring _savedRange.
            builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyLink));
            builder.AddContent(117, L10n["Apply"]);
            builder.CloseElement();

            // The Remove button is only offered when the caret was inside an existing link as the
            // panel opened.
            if (_hasExistingLink)
            {
                builder.OpenElement(118, "button");
                builder.AddAttribute(119, "style", "height:32px;padding:0 14px;background:var(--neutral-100);color:var(--neutral-600);border:1px solid var(--neutral-200);border-radius:6px;font-size:13px;cursor:pointer;");
                builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveLink));
                builder.AddContent(121, L10n["Remove"]);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Editable content area
        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "id", _editorId);
        builder.AddAttribute(124, "class", "editor-content");
        builder.AddAttribute(125, "contenteditable", "true");
        // The editable div has no child content from Blazor, so later renders leave the user's
        // HTML in it alone.
        builder.AddAttribute(126, "style", "min-height:" + (Rows * 24) + "px;width:100%;border:none;border-top:1px solid var(--neutral-200);padding:16px;font-size:14px;line-height:1.6;color:var(--neutral-700);overflow-y:auto;font-family:inherit;outline:none;background:white;");
        // Clicks and key releases only refresh the toolbar flags and colour; they do not read the
        // content back.
        builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateToolbarState));
        builder.AddAttribute(128, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, UpdateToolbarState));
        // Losing focus is the point where plain typing is copied into Value and reported to the
        // parent.
        builder.AddAttribute(129, "onfocusout", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, OnContentChanged));
        builder.CloseElement();

        // The hint footer is omitted when HintText is null or empty.
        if (!string.IsNullOrEmpty(HintText))
        {
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "style", "padding:8px 16px;background:var(--neutral-50);border-top:1px solid var(--neutral-200);border-radius:0 0 var(--radius-md) var(--radius-md);font-size:12px;color:var(--neutral-500);");
            builder.AddContent(132, HintText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only on first render because the div must exist in the DOM before its id can be
        // found; later changes to Value are not pushed back in.
        if (firstRender)
        {
            // The contenteditable area is not bound, so the initial HTML is written into it once.
            var contentValue = string.IsNullOrEmpty(Value) ? "" : Value;
            // EscapeJsString yields a quoted literal, so the HTML arrives in innerHTML unchanged
            // after the script parser decodes the escapes.
            await JsEval($@"(function(){{ var el=document.getElementById('{_editorId}'); if(el) {{ el.innerHTML={EscapeJsString(contentValue)}; }} }})()");
        }
    }

    private async Task OnSubjectChanged(ChangeEventArgs e)
    {
        // Stores the value locally before notifying, so the next render shows the committed text
        // even if the parent does not rebind.
        SubjectValue = e.Value?.ToString() ?? string.Empty;
        await SubjectValueChanged.InvokeAsync(SubjectValue);
    }

    /// <summary>
    /// Each handler maps a button to a browser execCommand name and shares one path: run the
    /// command, refresh the toolbar, report the content.
    /// </summary>
    private Task OnBold() => ExecToolbarCommand("bold");
    private Task OnItalic() => ExecToolbarCommand("italic");
    private Task OnUnderline() => ExecToolbarCommand("underline");
    private Task OnAlignLeft() => ExecToolbarCommand("justifyLeft");
    private Task OnAlignCenter() => ExecToolbarCommand("justifyCenter");
    private Task OnAlignRight() => ExecToolbarCommand("justifyRight");
    private Task OnBulletList() => ExecToolbarCommand("insertUnorderedList");

    /// <summary>
    /// Focusing the element first makes execCommand act on the editor's selection, and the script
    /// returns early if the element is missing.
    /// </summary>
    private async Task ExecToolbarCommand(string command)
    {
        await JsEval($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return;
                el.focus();
                document.execCommand('{command}',false,null);
            }})()");
        // Querying state before reading content lets the next render show the new formatting flags
        // alongside the updated Value.
        await QueryToolbarState();
        await ReadContent();
    }

    /// <summary>
    /// Restores the saved range before foreColor because focus may have moved to the picker's
    /// inputs. It then saves the resulting range again, so further colour changes in the same
    /// session hit the same text.
    /// </summary>
    private async Task ExecColorCommand(string color)
    {
        await JsEval($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return;
                el.focus();
                var sel=window.getSelection();
                if(el._savedRange){{
                    sel.removeAllRanges();
                    sel.addRange(el._savedRange);
                }}
                document.execCommand('foreColor',false,'{EscapeJs(color)}');
                if(sel&&sel.rangeCount>0) el._savedRange=sel.getRangeAt(0).cloneRange();
            }})()");
        await QueryToolbarState();
        await ReadContent();
    }

    /// <summary>
    /// Used by click and keyup on the editable area; it never raises ValueChanged.
    /// </summary>
    private async Task UpdateToolbarState() => await QueryToolbarState();

    private async Task QueryToolbarState()
    {
        try
        {
            // The script returns three "1"/"0" flags and a colour, converting an "rgb(r, g, b)"
            // answer to hex. For rgb(255, 0, 0): (1<<24)+(255<<16)+0+0 becomes "1ff0000", and
            // slice(1) leaves "#ff0000".
            var result = await JS.InvokeAsync<string[]>("eval", @"(function(){
                    var b=document.queryCommandState('bold')?'1':'0';
                    var i=document.queryCommandState('italic')?'1':'0';
                    var u=document.queryCommandState('underline')?'1':'0';
                    var c=document.queryCommandValue('foreColor')||'';
                    if(c.indexOf('rgb')===0){
                        var m=c.match(/\d+/g);
                        if(m&&m.length>=3) c='#'+((1<<24)+(+m[0]<<16)+(+m[1]<<8)+(+m[2])).toString(16).slice(1);
                    }
                    return [b,i,u,c];
                })()");
            // Any other array shape is ignored, leaving all flags as they were.
            if (result != null && result.Length == 4)
            {
                IsBold = result[0] == "1";
                IsItalic = result[1] == "1";
                IsUnderline = result[2] == "1";
                // A colour that could not be converted still starts with "rgb" and is skipped;
                // upper-casing lets browser-reported colours match the uppercase palette.
                if (!string.IsNullOrEmpty(result[3]) && result[3].StartsWith("#"))
                {
                    _selectedColor = result[3].ToUpperInvariant();
                }
            }
        }
        catch
        {
            /* Ignore - toolbar state stays unchanged */
        }
    }

    /// <summary>
    /// Opening records the colour at open time, clears the applied flag, hides the link panel and
    /// saves the selection; pressing the button again goes through the same close path as an
    /// outside click.
    /// </summary>
    private async Task ToggleColorPicker()
    {
        if (!_showColorPicker)
        {
            _colorWhenOpened = _selectedColor;
            _colorAppliedDuringSession = false;
            _showColorPicker = true;
            _showLinkPanel = false;
            // The toolbar button cancelled mousedown, so the editor's selection is still live here
            // and can be captured.
            await SaveSelection();
        }
        else
        {
            await CloseAndApplyColor();
        }
    }

    /// <summary>
    /// Stores a copy of the current range on the editor element, but only if the range starts
    /// inside this editor; otherwise the earlier saved range is kept.
    /// </summary>
    private async Task SaveSelection()
    {
        await JsEval($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return;
                var sel=window.getSelection();
                if(sel&&sel.rangeCount>0){{
                    var r=sel.getRangeAt(0);
                    if(el.contains(r.startContainer)) el._savedRange=r.cloneRange();
                }}
            }})()");
    }

    /// <summary>
    /// Closing before the command ends the picker session; the flag stops CloseAndApplyColor from
    /// applying again.
    /// </summary>
    private async Task ApplyColorAndClose(string color)
    {
        _selectedColor = color;
        _colorAppliedDuringSession = true;
        _showColorPicker = false;
        await ExecColorCommand(color);
    }

    /// <summary>
    /// If the event carries no value, the current colour is applied again.
    /// </summary>
    private async Task OnNativeColorConfirmed(ChangeEventArgs e)
    {
        var color = e.Value?.ToString() ?? _selectedColor;
        _selectedColor = color;
        _colorAppliedDuringSession = true;
        await ExecColorCommand(color);
    }

    private async Task OnHexInputChanged(ChangeEventArgs e)
    {
        // Trims the input and treats null as empty; a missing "#" is added, so "1a2b3c" becomes
        // "#1a2b3c".
        var color = e.Value?.ToString()?.Trim() ?? "";
        if (!color.StartsWith("#")) color = "#" + color;
        // Only apply when it looks like a complete valid hex
        if (color.Length == 7)
        {
            _selectedColor = color;
            _colorAppliedDuringSession = true;
            await ExecColorCommand(color);
        }
    }

    private async Task CloseAndApplyColor()
    {
        // The panel is hidden first, so it closes even when no colour command follows.
        _showColorPicker = false;
        // Only apply the displayed (last previewed) color if nothing was explicitly applied this session
        // and the color actually differs from what was there when the picker opened.
        if (!_colorAppliedDuringSession && _selectedColor != _colorWhenOpened)
            await ExecColorCommand(_selectedColor);
    }

    private async Task ToggleLinkPanel()
    {
        // A second press closes the panel and discards the URL.
        if (_showLinkPanel) { CloseLinkPanel(); return; }
        _showColorPicker = false;
        _showLinkPanel = true;
        // Saving the selection before the panel takes focus gives ApplyLink and RemoveLink a range
        // to restore.
        await SaveSelection();
        // Detect existing link at cursor
        var existing = await JsEval<string>($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return '';
                var sel=window.getSelection();
                if(!sel||!sel.rangeCount) return '';
                var node=sel.anchorNode;
                while(node&&node!==el){{
                    if(node.nodeName==='A') return node.href||'';
                    node=node.parentNode;
                }}
                return '';
            }})()");
        // A cancelled call returns null, which is treated as no link.
        _linkUrl = existing ?? "";
        _hasExistingLink = !string.IsNullOrEmpty(_linkUrl);
    }

    /// <summary>
    /// Resets all link-panel state so the next opening starts empty.
    /// </summary>
    private void CloseLinkPanel()
    {
        _showLinkPanel = false;
        _linkUrl = "";
        _hasExistingLink = false;
    }

    private async Task ApplyLink()
    {
        // An empty or whitespace URL closes the panel without touching the document.
        if (string.IsNullOrWhiteSpace(_linkUrl))
        {
            CloseLinkPanel();
            return;
        }

        var url = _linkUrl.Trim();
        if (!url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("mailto:"))
            url = "https://" + url;

        // Restores the saved range, then createLink wraps the selected text in an anchor with the
        // escaped URL.
        await JsEval($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return;
                el.focus();
                var sel=window.getSelection();
                if(el._savedRange){{
                    sel.removeAllRanges();
                    sel.addRange(el._savedRange);
                }}
                document.execCommand('createLink',false,'{EscapeJs(url)}');
            }})()");

        // The panel state is cleared before reading content, so the re-render triggered by the
        // parent shows the panel closed.
        _showLinkPanel = false;
        _linkUrl = "";
        _hasExistingLink = false;
        await ReadContent();
    }

    /// <summary>
    /// Restores the saved range and runs "unlink" on it, then clears the panel state and reports
    /// the new HTML.
    /// </summary>
    private async Task RemoveLink()
    {
        await JsEval($@"(function(){{
                var el=document.getElementById('{_editorId}');
                if(!el) return;
                el.focus();
                var sel=window.getSelection();
                if(el._savedRange){{
                    sel.removeAllRanges();
                    sel.addRange(el._savedRange);
                }}
                document.execCommand('unlink',false,null);
            }})()");

        _showLinkPanel = false;
        _linkUrl = "";
        _hasExistingLink = false;
        await ReadContent();
    }

    /// <summary>
    /// Focus-out handler that copies the typed HTML into Value.
    /// </summary>
    private async Task OnContentChanged() => await ReadContent();

    /// <summary>
    /// This is the single point where editor HTML flows back to the parent; every edit path ends
    /// here.
    /// </summary>
    private async Task ReadContent()
    {
        var html = await JsEval<string>($"(function(){{ var el=document.getElementById('{_editorId}'); return el ? el.innerHTML : ''; }})()");
        // A disposed component or a cancelled call gives null, which becomes an empty string that
        // is still reported through ValueChanged.
        Value = html ?? string.Empty;
        await ValueChanged.InvokeAsync(Value);
    }

    /// <summary>
    /// Only TaskCanceledException is swallowed; any other JS interop error reaches the caller.
    /// </summary>
    private async Task JsEval(string script)
    {
        if (_disposed) return;
        try { await JS.InvokeVoidAsync("eval", script); }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Returns default, which is null for string, when disposed or cancelled, so callers fall back
    /// with "??".
    /// </summary>
    private async Task<T?> JsEval<T>(string script)
    {
        if (_disposed) return default;
        try { return await JS.InvokeAsync<T>("eval", script); }
        catch (TaskCanceledException) { return default; }
    }

    // Escapes a string so it can be embedded in a single-quoted JS string literal.
    // Backslashes, single quotes and newlines are escaped and carriage returns dropped.
    private static string EscapeJs(string s) =>
        s.Replace("\\", "\\\\")
         .Replace("'", "\\'")
         .Replace("\n", "\\n")
         .Replace("\r", "");

    // Produces a single-quoted JavaScript string literal holding HTML content for an eval() script.
    // Backslashes, single quotes, newlines and '<' are escaped.
    private static string EscapeJsString(string s) =>
        "'" + s
            .Replace("\\", "\\\\")
            .Replace("'", "\\'")
            .Replace("\n", "\\n")
            .Replace("\r", "")
            .Replace("<", "\\x3c")
        + "'";

    /// <summary>
    /// Only sets the flag; the DOM element and its _savedRange are left to the page.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
    }
}
