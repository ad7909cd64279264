/*
 * Renders a color-setting popover as a Blazor component: a Solid/Gradient toggle, a Linear/Radial
 * toggle, a swatch and hex text box for each color, an angle select for linear gradients and a
 * gradient preview strip. Every edit writes straight into the bound Entry object. Color edits
 * report EntryChanged only after a debounce delay, while fill type, gradient type and angle
 * changes report it at once. ShouldRender holds back renders while a debounce is pending, except
 * once after a swatch-picker edit. On first render the component registers a JS outside-click
 * listener when OnDismiss is bound, and DisposeAsync cancels any pending notification and
 * unregisters that listener.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components
{
	/// <summary>
	/// Renk ayarı popover'ı: Solid/Gradient toggle, hex input'lar ve debounce'lu kaydetme.
	/// </summary>
	public class ColorSettingPicker : ComponentBase, IAsyncDisposable
	{
		[Inject] private IJSRuntime JS { get; set; }
		[Inject] private SettingsL10n L10n { get; set; }

		/// <summary>
		/// The setters change this object's properties in place and then pass the same instance to
		/// EntryChanged, so the parent sees the edits on its own object.
		/// </summary>
		[Parameter] public GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry Entry { get; set; }
		[Parameter] public EventCallback<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry> EntryChanged { get; set; }
		/// <summary>
		/// Raised with no arguments, and only for edits from the swatch color picker, never from
		/// the hex text box.
		/// </summary>
		[Parameter] public EventCallback EntryPreviewChanged { get; set; }
		[Parameter] public EventCallback<int> AngleChanged { get; set; }
		[Parameter] public EventCallback OnDismiss { get; set; }
		/// <summary>
		/// Shown in the swatch, hex box and preview when Color1 or Color2 is null; it is never
		/// written back into Entry.
		/// </summary>
		[Parameter] public string DefaultColor { get; set; } = "#7F56D9";
		/// <summary>
		/// Delay in milliseconds given to Task.Delay before a color edit is reported; each new edit
		/// restarts it.
		/// </summary>
		[Parameter] public int DebounceMs { get; set; } = 500;

		/// <summary>
		/// Replaced on every debounced edit; the previous source is cancelled and disposed first.
		/// </summary>
		private CancellationTokenSource _debounceCts;
		/// <summary>
		/// True from a color edit until the delayed notification runs or an immediate change clears
		/// it; ShouldRender reads it to suppress renders.
		/// </summary>
		private bool _isDebouncing;

		/// <summary>Popover dış tık dinleyicisine kaydedilen JS id'si (unregister için).</summary>
		private int _dismissId = -1;
		/// <summary>
		/// Created only when the outside-click listener is registered; DisposeAsync disposes it.
		/// </summary>
		private DotNetObjectReference<ColorSettingPicker> _selfRef;

		/// <summary>
		/// Tıklamaların "dışarı" sayılmaması gereken alanlar: popover ve sonuç swatch'ı.
		/// </summary>
		private const string DismissInsideSelector = ".color-popover,.color-result-swatch";

		/// <summary>
		/// Color input'undan gelen yerel düzenlemeden sonra, debounce sürerken bile
		/// bir render'a izin verir.
		/// </summary>
		private bool _localEdit;

		/// <summary>
		/// Values are strings matching the option values sent back by the select; SetAngle parses
		/// them as integers.
		/// </summary>
		private static readonly (string Value, string Label)[] AngleOptions =
		{
			("0", "↑ 0°"),
			("45", "↗ 45°"),
			("90", "→ 90°"),
			("135", "↘ 135°"),
			("180", "↓ 180°"),
			("225", "↙ 225°"),
			("270", "← 270°"),
			("315", "↖ 315°"),
		};

		/// <summary>
		/// Sequence numbers are fixed literals per position; the helper methods open regions, so
		/// their own sequences can restart at 0.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<style>\r\n        .color-popover { display:none; position:absolute; top:calc(100% + 4px); right:0; z-index:20; background:white; border:1px solid #E4E7EC; border-radius:12px; box-shadow:0 8px 24px rgba(16,24,40,0.12); padding:14px; width:260px; }\r\n        .color-popover.open { display:block; }\r\n        /* Mobil: popover alta sabit tam genislik bottom-sheet; absolute kalinca color row altinda ekran\r\n           disina tasip kirpiliyordu. position:fixed container overflow'undan etkilenmez. */\r\n        @media (max-width: 768px) {\r\n            .color-popover { position:fixed; left:16px; right:16px; bottom:16px; top:auto; width:auto; max-height:80vh; overflow-y:auto; z-index:100; }\r\n        }\r\n        /* Template Editor mobil: max-width media query WebView'da güvenilmez tetiklendiği için popover\r\n           desktop konumunda (wrapper'in hard-coded top/right'i) kalip sol/alt kenardan kesiliyordu.\r\n           .te-mobile (C# DeviceInfo ile eklenen, güvenilir) ile alt-sheet'e zorla; alt toolbar +\r\n           iPhone safe-area'yi temizle. position:fixed → wrapper'in top/right'ini yok sayar. */\r\n        .te-mobile .color-popover { position:fixed; left:16px; right:16px; top:auto; bottom:calc(56px + env(safe-area-inset-bottom, 0px)); width:auto; max-height:70vh; overflow-y:auto; z-index:1000; }\r\n        .color-mode-toggle { display:flex; gap:4px; margin-bottom:12px; }\r\n        .cmt-btn { flex:1; padding:5px 0; font-size:12px; font-weight:600; border:1px solid #E4E7EC; border-radius:6px; background:white; color:#667085; cursor:pointer; transition:all 150ms ease; font-family:inherit; }\r\n        .cmt-btn.active { background:var(--brand-primary-50); color:var(--brand-primary-600); border-color:var(--brand-primary-300); }\r\n        .color-picker-wrap { width:28px; height:28px; border-radius:8px; overflow:hidden; position:relative; border:1px solid rgba(0,0,0,0.1); flex-shrink:0; }\r\n        .color-picker-preview { width:100%; height:100%; }\r\n        .color-picker-input { position:absolute; inset:-4px; width:calc(100% + 8px); height:calc(100% + 8px); opacity:0; cursor:pointer; }\r\n        .color-solid-controls { display:flex; align-items:center; gap:8px; }\r\n        .color-row-hex { width:80px; font-size:12px; padding:5px 8px; border:1px solid #E4E7EC; border-radius:6px; font-family:monospace; text-transform:uppercase; }\r\n        .color-gradient-controls { display:flex; flex-direction:column; gap:8px; }\r\n        .color-gradtype-toggle { display:flex; gap:4px; margin-bottom:4px; }\r\n        .cgt-btn { flex:1; padding:4px 0; font-size:11px; font-weight:600; border:1px solid #E4E7EC; border-radius:6px; background:white; color:#667085; cursor:pointer; transition:all 150ms ease; font-family:inherit; }\r\n        .cgt-btn.active { background:var(--brand-primary-50); color:var(--brand-primary-600); border-color:var(--brand-primary-300); }\r\n        .color-grad-row { display:flex; align-items:center; gap:8px; }\r\n        .color-grad-label { font-size:11px; font-weight:600; color:#98A2B3; min-width:12px; }\r\n        .color-grad-hex { width:72px; font-size:12px; padding:5px 8px; border:1px solid #E4E7EC; border-radius:6px; font-family:monospace; text-transform:uppercase; }\r\n        .color-angle-row { display:flex; align-items:center; gap:8px; }\r\n        .color-angle-label { font-size:11px; font-weight:600; color:#98A2B3; }\r\n        .color-angle-select { font-size:12px; padding:4px 8px; border:1px solid #E4E7EC; border-radius:6px; font-family:inherit; }\r\n        .color-grad-preview { height:8px; border-radius:4px; margin-top:4px; }\r\n    </style>");
			// With no Entry only the style block is emitted, so no handler that writes to Entry
			// can fire.
			if (Entry == null)
			{
				return;
			}
			// Fallback is for display only; an empty string is not null and is shown as is.
			var color1 = Entry.Color1 ?? DefaultColor;
			var color2 = Entry.Color2 ?? DefaultColor;

			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "color-popover open");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "color-mode-toggle");
			AddToggleButton(builder, 5, "cmt-btn", Entry.FillType == ColorFillType.Solid, L10n["Solid"], () => SetFillType(ColorFillType.Solid));
			AddToggleButton(builder, 6, "cmt-btn", Entry.FillType == ColorFillType.Gradient, L10n["Gradient"], () => SetFillType(ColorFillType.Gradient));
			builder.CloseElement();

			// Any FillType other than Solid takes the gradient branch.
			if (Entry.FillType == ColorFillType.Solid)
			{
				builder.OpenElement(7, "div");
				builder.AddAttribute(8, "class", "color-solid-controls");
				AddColorInputs(builder, 9, color1, "color-picker-input", "color-row-hex", SetColor1);
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "class", "color-gradient-controls");

				builder.OpenElement(12, "div");
				builder.AddAttribute(13, "class", "color-gradtype-toggle");
				AddToggleButton(builder, 14, "cgt-btn", Entry.GradientType == ColorGradientType.Linear, L10n["Linear"], () => SetGradientType(ColorGradientType.Linear));
				AddToggleButton(builder, 15, "cgt-btn", Entry.GradientType == ColorGradientType.Radial, L10n["Radial"], () => SetGradientType(ColorGradientType.Radial));
				builder.CloseElement();

				builder.OpenElement(16, "div");
				builder.AddAttribute(17, "class", "color-grad-row");
				builder.AddMarkupContent(18, "<span class=\"color-grad-label\">1</span>");
				AddColorInputs(builder, 19, color1, "color-picker-input color-grad-1", "color-grad-hex", SetColor1);
				builder.CloseElement();

				builder.OpenElement(20, "div");
				builder.AddAttribute(21, "class", "color-grad-row");
				builder.AddMarkupContent(22, "<span class=\"color-grad-label\">2</span>");
				AddColorInputs(builder, 23, color2, "color-picker-input color-grad-2", "color-grad-hex", SetColor2);
				builder.CloseElement();

				if (Entry.GradientType == ColorGradientType.Linear)
				{
					builder.OpenElement(24, "div");
					builder.AddAttribute(25, "class", "color-angle-row");
					builder.OpenElement(26, "span");
					builder.AddAttribute(27, "class", "color-angle-label");
					builder.AddContent(28, L10n["Angle"]);
					builder.CloseElement();
					builder.OpenElement(29, "select");
					builder.AddAttribute(30, "class", "color-angle-select");
					// The select gets the entry's integer angle, which matches an option only when
					// it equals one of AngleOptions' values, e.g. 90 matches "90".
					builder.AddAttribute(31, "value", Entry.LineerGradientAngle);
					builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetAngle(e.Value?.ToString())));
					// Each iteration reuses sequences 33 to 35, as loops in a hand-built render
					// tree do.
					foreach (var option in AngleOptions)
					{
						builder.OpenElement(33, "option");
						builder.AddAttribute(34, "value", option.Value);
						// Labels are added as markup, so the arrow characters are inserted into
						// the option unescaped.
						builder.AddMarkupContent(35, option.Label);
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.OpenElement(36, "div");
				builder.AddAttribute(37, "class", "color-grad-preview");
				// The preview shows the entry's current colors, gradient type and angle, with
				// DefaultColor passed to ToCssBackground for missing colors.
				builder.AddAttribute(38, "style", "background: " + ColorSettingExtensions.ToCssBackground(Entry, Entry.LineerGradientAngle, DefaultColor) + ";");
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();
		}

		/// <summary>
		/// Wraps the button in a region so its sequences 0 to 3 stay local; an inactive button
		/// keeps a trailing space in its class. The EventCallback is bound to this component, so a
		/// render request follows the handler, subject to ShouldRender.
		/// </summary>
		private void AddToggleButton(RenderTreeBuilder builder, int sequence, string cssClass, bool active, object label, Func<Task> onClick)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "button");
			builder.AddAttribute(1, "class", cssClass + " " + (active ? "active" : ""));
			builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
			builder.AddContent(3, label);
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Builds a preview div with the invisible color input laid over it, followed by a hex text
		/// box. The picker calls setColor with fromText false and the text box with true, both on
		/// every oninput event. A maxlength of 7 fits '#' plus six digits.
		/// </summary>
		private void AddColorInputs(RenderTreeBuilder builder, int sequence, string value, string pickerClass, string hexClass, Action<string, bool> setColor)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "color-picker-wrap");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "color-picker-preview");
			builder.AddAttribute(4, "style", "background: " + value + ";");
			builder.CloseElement();
			builder.OpenElement(5, "input");
			builder.AddAttribute(6, "type", "color");
			builder.AddAttribute(7, "class", pickerClass);
			builder.AddAttribute(8, "value", value);
			builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => setColor(e.Value?.ToString(), false)));
			builder.CloseElement();
			builder.CloseElement();
			builder.OpenElement(10, "input");
			builder.AddAttribute(11, "type", "text");
			builder.AddAttribute(12, "class", hexClass);
			builder.AddAttribute(13, "maxlength", "7");
			builder.AddAttribute(14, "value", value);
			builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => setColor(e.Value?.ToString(), true)));
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// A picker edit sets _localEdit, so the render after that handler goes through once and
		/// clears the flag. A text-box edit sets only _isDebouncing, so renders stay suppressed and
		/// a partly typed value such as "#12" is not overwritten. When the delay ends,
		/// _isDebouncing is cleared and StateHasChanged renders the normalized color.
		/// </summary>
		protected override bool ShouldRender()
		{
			if (_localEdit)
			{
				_localEdit = false;
				return true;
			}
			return !_isDebouncing;
		}

		/// <summary>
		/// Popover ilk render edildiğinde, OnDismiss bağlıysa dış-tık dinleyicisini kaydeder.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Registration happens only on the first render; if OnDismiss is bound later, no
			// listener is ever added.
			if (!firstRender || !OnDismiss.HasDelegate)
			{
				return;
			}
			// On failure _dismissId stays -1, so DisposeAsync skips the unregister call.
			try
			{
				_selfRef = DotNetObjectReference.Create(this);
				// The JS side receives this component's reference and the selector for the regions
				// that count as inside, and returns an id for unregistering.
				var id = await JS.InvokeAsync<int>("DismissOutside.register", _selfRef, DismissInsideSelector);
				_dismissId = id;
			}
			catch
			{
				/* interop henüz hazır değilse sessiz geç */
			}
		}

		/// <summary>
		/// JS dış-tık dinleyicisi tarafından çağrılır; OnDismiss'i tetikler.
		/// </summary>
		[JSInvokable]
		public async Task OnDismissRequested()
		{
			if (OnDismiss.HasDelegate)
			{
				await OnDismiss.InvokeAsync();
			}
		}

		/// <summary>
		/// EntryChanged'ı DebounceMs sonra bildirir; yeni bir giriş bekleyen bildirimi iptal eder.
		/// </summary>
		private void NotifyEntryDebounced()
		{
			// Set before the new delay starts so the render that follows this edit is held back
			// unless _localEdit allows it.
			_isDebouncing = true;
			// Cancelling the pending delay makes its Task.Delay throw TaskCanceledException, which
			// the catch below absorbs, so only the last edit in a burst is reported.
			_debounceCts?.Cancel();
			_debounceCts?.Dispose();
			_debounceCts = new CancellationTokenSource();
			var token = _debounceCts.Token;
			// The delay runs off the renderer's context, so the notification must be sent back
			// through InvokeAsync.
			_ = Task.Run(async () =>
			{
				try
				{
					await Task.Delay(DebounceMs, token);
					// Covers a cancel that lands after the delay has already finished.
					if (token.IsCancellationRequested)
					{
						return;
					}
					// ComponentBase.InvokeAsync runs the callback on the renderer's dispatcher,
					// where parameters and StateHasChanged may be used.
					await InvokeAsync(async () =>
					{
						_isDebouncing = false;
						if (EntryChanged.HasDelegate)
						{
							await EntryChanged.InvokeAsync(Entry);
						}
						// Needed because no event handler triggers this render; with _isDebouncing
						// now false, ShouldRender lets it through.
						StateHasChanged();
					});
				}
				catch (TaskCanceledException)
				{
					/* yeni giriş geldi, yut */
				}
			}, token);
		}

		/// <summary>Stil/tip değişimi — debounce gerekmez.</summary>
		private async Task NotifyEntryImmediate()
		{
			// Stops a pending debounced report so a stale one cannot follow this change; the
			// source is disposed on the next debounced edit or in DisposeAsync.
			_debounceCts?.Cancel();
			// Cleared so the render after this click handler is allowed.
			_isDebouncing = false;
			if (EntryChanged.HasDelegate)
			{
				await EntryChanged.InvokeAsync(Entry);
			}
		}

		private Task SetFillType(GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType type)
		{
			Entry.FillType = type;
			return NotifyEntryImmediate();
		}

		private Task SetGradientType(GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType type)
		{
			Entry.GradientType = type;
			return NotifyEntryImmediate();
		}

		/// <summary>
		/// fromText=true iken render zorlanmaz ve önizleme bildirilmez; text alanı kullanıcının yazdığı gibi kalır.
		/// </summary>
		private void SetColor1(string value, bool fromText = false)
		{
			Entry.Color1 = NormalizeHex(value);
			if (!fromText)
			{
				// Set before NotifyEntryDebounced sets _isDebouncing, so ShouldRender still lets
				// the picker edit render once.
				_localEdit = true;
			}
			NotifyEntryDebounced();
			if (!fromText)
			{
				// Only the picker path fires the preview, so typed hex values reach listeners only
				// through the debounced EntryChanged.
				NotifyPreviewOnly();
			}
		}

		private void SetColor2(string value, bool fromText = false)
		{
			Entry.Color2 = NormalizeHex(value);
			if (!fromText)
			{
				_localEdit = true;
			}
			NotifyEntryDebounced();
			if (!fromText)
			{
				NotifyPreviewOnly();
			}
		}

		private void NotifyPreviewOnly()
		{
			if (!EntryPreviewChanged.HasDelegate)
			{
				return;
			}
			// Not awaited, so the color setter returns before preview listeners finish.
			_ = EntryPreviewChanged.InvokeAsync();
		}

		/// <summary>
		/// Baştaki '#'i kırpar, ilk 6 geçerli hex karakteri toplar ve '#' ile döndürür.
		/// Boş değer olduğu gibi döner.
		/// </summary>
		private static string NormalizeHex(string value)
		{
			// Null comes back as null, so display falls back to DefaultColor; a whitespace-only
			// value is stored unchanged.
			if (string.IsNullOrWhiteSpace(value))
			{
				return value;
			}
			var candidate = value.Trim();
			if (candidate.StartsWith("#"))
			{
				candidate = candidate.Substring(1);
			}
			// Example: " #12g3456789" is trimmed, loses its '#', skips 'g' and keeps the first six
			// digits, giving "#123456". "ab" gives "#ab" because fewer than six digits are not
			// padded, and letter case is kept.
			var sb = new System.Text.StringBuilder(6);
			foreach (var c in candidate)
			{
				if (Uri.IsHexDigit(c))
				{
					sb.Append(c);
				}
				// Checked after each append so collecting stops as soon as six digits are kept.
				if (sb.Length >= 6)
				{
					break;
				}
			}
			return "#" + sb.ToString();
		}

		private Task SetAngle(string value)
		{
			// Any value that does not parse, including null, resets the angle to 180.
			Entry.LineerGradientAngle = int.TryParse(value, out var a) ? a : 180;
			return NotifyEntryImmediate();
		}

		/// <summary>
		/// Bekleyen debounce'u iptal eder ve dış-tık dinleyicisinin kaydını kaldırır.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
			// Cancelling stops a pending delayed notification from reaching a disposed component.
			_debounceCts?.Cancel();
			_debounceCts?.Dispose();
			// A non-negative id means registration succeeded in OnAfterRenderAsync.
			if (_dismissId >= 0)
			{
				try
				{
					// Any JS error is swallowed and the id is cleared regardless.
					await JS.InvokeVoidAsync("DismissOutside.unregister", _dismissId);
				}
				catch { }
				_dismissId = -1;
			}
			// Disposed after unregistering, so the listener no longer holds the reference when it
			// is released.
			_selfRef?.Dispose();
			_selfRef = null;
		}
	}
}
