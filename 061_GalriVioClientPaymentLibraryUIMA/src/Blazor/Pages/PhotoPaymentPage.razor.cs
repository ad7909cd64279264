/*
 * Renders the payment screen where a customer reviews the download and print products, adjusts the
 * print quantity and starts payment, themed by view model colors and optional background media.
 * Product rows appear only for enabled options, each priced as currency text followed by a
 * two-decimal number. The on-screen quantity buttons and the remote binding's Execute callback
 * share the same increase and decrease methods, so clamping and telemetry are identical for touch
 * and remote input. BuildRemoteState mirrors the visible texts and buttons as a KioskState. On
 * initialization the page subscribes to the view model's StateChanged event and resets its state;
 * Dispose detaches the handler.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Components;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Windows.Input;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Blazor.Pages;

public class PhotoPaymentPage : ComponentBase, IDisposable
{
	[Inject]
	private PaymentBlazorViewModel ViewModel { get; set; } = null!;

	[Inject]
	private IAppTelemetry Telemetry { get; set; } = null!;

	/// <summary>
	/// Fallback maximum when the configured maximum is zero or negative, and also a ceiling the
	/// increase step never goes past.
	/// </summary>
	private const int OneTimeHardLimit = 10;

	private const string CardIconMarkup =
		"<div class=\"payment-icon\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" width=\"36\" height=\"36\"><rect x=\"1\" y=\"4\" width=\"22\" height=\"16\" rx=\"2\"></rect>\r\n                <line x1=\"1\" y1=\"10\" x2=\"23\" y2=\"10\"></line></svg></div>\r\n\r\n        ";

	/// <summary>
	/// Sequence numbers are fixed per source position for Blazor's diffing; helpers use separate
	/// ranges (0–4 styles, 20–31 variables, 40–48 background, 100–112 download row, 200–227 print
	/// row) clear of the 10–14 and 50–78 used here.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		RenderStyleSheets(builder);

		builder.OpenComponent<RemoteScreenBinding>(10);
		builder.AddComponentParameter(11, "BackgroundKey", "PaymentScreenBackground");
		builder.AddComponentParameter(12, "ScreenKey", "photopayment");
		builder.AddComponentParameter(13, "Build", new Func<KioskState>(BuildRemoteState));
		builder.AddComponentParameter(14, "Execute", new Func<string, IReadOnlyDictionary<string, string>?, Task<bool>>(ExecuteRemoteAsync));
		builder.CloseComponent();

		RenderRootVariables(builder);
		RenderBackground(builder);

		builder.OpenComponent<BoothLogoComponent>(50);
		builder.CloseComponent();

		builder.OpenElement(51, "div");
		builder.AddAttribute(52, "class", "payment-screen");
		// Column layout stacks the card above the back button, which is emitted inside this
		// container after the card closes.
		builder.AddAttribute(53, "style", "flex-direction:column;");

		builder.OpenElement(54, "div");
		builder.AddAttribute(55, "class", "payment-card");
		builder.AddAttribute(56, "id", "paymentCard");
		builder.AddMarkupContent(57, CardIconMarkup);

		builder.OpenElement(58, "h2");
		builder.AddAttribute(59, "class", "payment-title");
		builder.AddContent(60, ViewModel.PaymentTitleText);
		builder.CloseElement();

		builder.OpenElement(61, "p");
		builder.AddAttribute(62, "class", "payment-subtitle");
		builder.AddContent(63, ViewModel.PaymentSubtitleText);
		builder.CloseElement();

		builder.OpenElement(64, "div");
		builder.AddAttribute(65, "class", "payment-products");
		builder.AddAttribute(66, "id", "paymentProducts");
		RenderDownloadProduct(builder);
		RenderPrintProduct(builder);
		builder.CloseElement();

		builder.OpenElement(67, "button");
		builder.AddAttribute(68, "class", "booth-btn-primary payment-pay-btn");
		builder.AddAttribute(69, "type", "button");
		// Colors come inline from the view model, on top of the button's classes; the back button
		// repeats the same pair.
		builder.AddAttribute(70, "style", "background:" + ViewModel.ButtonBgCss + "; color:" + ViewModel.ButtonTextColor + ";");
		builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(PayAsync)));
		builder.AddContent(72, ViewModel.PayButtonText);
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenElement(73, "button");
		builder.AddAttribute(74, "class", "cancel-btn");
		builder.AddAttribute(75, "style", "position:static;margin:16px auto 0 auto;display:block;background:" + ViewModel.ButtonBgCss + "; color:" + ViewModel.ButtonTextColor + ";");
		builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(GoBackAsync)));
		// The label choice on IsPaymentStartCancelButtonVisible is repeated in BuildRemoteState,
		// so remote clients see the same text.
		builder.AddContent(77, ViewModel.IsPaymentStartCancelButtonVisible ? ViewModel.PaymentGoBackText : ViewModel.PaymentQRGoBackText);
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenComponent<DashboardButtonComponent>(78);
		builder.CloseComponent();
	}

	private static void RenderStyleSheets(RenderTreeBuilder builder)
	{
		builder.OpenComponent<BoothVariables>(0);
		builder.CloseComponent();
		builder.OpenComponent<BoothBase>(1);
		builder.CloseComponent();
		builder.OpenComponent<BoothComponents>(2);
		builder.CloseComponent();
		builder.OpenComponent<BoothLayout>(3);
		builder.CloseComponent();
		builder.OpenComponent<PaymentStyles>(4);
		builder.CloseComponent();
	}

	private void RenderRootVariables(RenderTreeBuilder builder)
	{
		builder.OpenElement(20, "style");
		builder.AddMarkupContent(21, "\r\n    :root {\r\n        --booth-bg: ");
		builder.AddContent(22, ViewModel.BackgroundColorStyle);
		builder.AddMarkupContent(23, ";\r\n        --ak-bg: ");
		builder.AddContent(24, ViewModel.BackgroundColor);
		builder.AddMarkupContent(25, ";\r\n        --ak-primary: ");
		builder.AddContent(26, ViewModel.PrimaryColor);
		builder.AddMarkupContent(27, ";\r\n        --ak-secondary: ");
		builder.AddContent(28, ViewModel.SecondaryColor);
		builder.AddMarkupContent(29, ";\r\n        --ak-btn-text: ");
		builder.AddContent(30, ViewModel.ButtonTextColor);
		// Besides the root variables, this block left-aligns product names.
		builder.AddMarkupContent(31, ";\r\n    }\r\n\r\n    .payment-product-name {\r\n        text-align: left;\r\n    }\r\n");
		builder.CloseElement();
	}

	private void RenderBackground(RenderTreeBuilder builder)
	{
		if (!ViewModel.HasBackgroundMedia)
		{
			return;
		}

		builder.OpenElement(40, "div");
		builder.AddAttribute(41, "class", "booth-bg");
		// InvariantCulture keeps a dot decimal separator in the CSS value whatever the current
		// culture.
		builder.AddAttribute(42, "style", "opacity: " + ViewModel.BgOpacity.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ";");
		if (ViewModel.IsBackgroundVideo)
		{
			builder.OpenComponent<BoothBackgroundVideo>(43);
			builder.AddComponentParameter(44, "Src", ViewModel.BackgroundMediaSrc);
			builder.CloseComponent();
		}
		else
		{
			builder.OpenElement(45, "img");
			builder.AddAttribute(46, "src", ViewModel.BackgroundMediaSrc);
			builder.AddAttribute(47, "alt");
			builder.AddAttribute(48, "style", "opacity:1;");
			builder.CloseElement();
		}
		builder.CloseElement();
	}

	private void RenderDownloadProduct(RenderTreeBuilder builder)
	{
		if (!ViewModel.IsDownloadOptionEnabled)
		{
			return;
		}

		builder.OpenElement(100, "div");
		builder.AddAttribute(101, "class", "payment-product selected");

		builder.OpenElement(102, "div");
		builder.OpenElement(103, "div");
		builder.AddAttribute(104, "class", "payment-product-name");
		builder.AddContent(105, ViewModel.DownloadProductName);
		builder.CloseElement();
		builder.OpenElement(106, "div");
		builder.AddAttribute(107, "class", "payment-product-subtitle");
		builder.AddContent(108, ViewModel.DownloadProductSubtitle);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(109, "div");
		builder.AddAttribute(110, "class", "payment-product-price");
		builder.AddContent(111, ViewModel.DownloadCurrency);
		// F2 always prints two decimals, so 5 shows as 5.00 directly after the currency text with
		// no space.
		builder.AddContent(112, ViewModel.DownloadPrice.ToString("F2"));
		builder.CloseElement();

		builder.CloseElement();
	}

	private void RenderPrintProduct(RenderTreeBuilder builder)
	{
		if (!ViewModel.IsPrintOptionEnabled)
		{
			return;
		}

		builder.OpenElement(200, "div");
		// This row carries the quantity controls; its minus and plus buttons call the same methods
		// as the remote qty actions.
		builder.AddAttribute(201, "class", "payment-product selected payment-product-with-qty");

		builder.OpenElement(202, "div");
		builder.OpenElement(203, "div");
		builder.AddAttribute(204, "class", "payment-product-name");
		builder.AddContent(205, ViewModel.PrintProductName);
		builder.CloseElement();
		builder.OpenElement(206, "div");
		builder.AddAttribute(207, "class", "payment-product-subtitle");
		builder.AddContent(208, ViewModel.PrintProductSubtitle);
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(209, "div");
		builder.AddAttribute(210, "class", "payment-qty-wrap");

		builder.OpenElement(211, "button");
		builder.AddAttribute(212, "type", "button");
		builder.AddAttribute(213, "class", "payment-qty-btn");
		builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(DecreasePrintQuantity)));
		builder.AddContent(215, "-");
		builder.CloseElement();

		builder.OpenElement(216, "span");
		builder.AddAttribute(217, "class", "payment-qty-value");
		builder.AddContent(218, ViewModel.PrintQuantity);
		builder.CloseElement();

		builder.OpenElement(219, "button");
		builder.AddAttribute(220, "type", "button");
		builder.AddAttribute(221, "class", "payment-qty-btn");
		builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(IncreasePrintQuantity)));
		builder.AddContent(223, "+");
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenElement(224, "div");
		builder.AddAttribute(225, "class", "payment-product-price");
		builder.AddContent(226, ViewModel.PrintCurrency);
		builder.AddContent(227, ViewModel.PrintPrice.ToString("F2"));
		builder.CloseElement();

		builder.CloseElement();
	}

	protected override void OnInitialized()
	{
		ViewModel.StateChanged += OnStateChanged;
		// The view model state is reset each time the page initializes, after the handler is
		// attached.
		ViewModel.ResetState();
	}

	private async Task PayAsync()
	{
		ExecuteCommand(ViewModel.PayButtonCommand);
		await InvokeAsync(StateHasChanged);
	}

	private async Task GoBackAsync()
	{
		ExecuteCommand(ViewModel.GoToBackCommand);
		await InvokeAsync(StateHasChanged);
	}

	private void IncreasePrintQuantity()
	{
		// A configured maximum of 0 or less falls back to 10; e.g. 0 gives maxAllowed 10, 3 gives
		// 3.
		var maxAllowed = ViewModel.MaxPrintQuantityAllowed <= 0 ? OneTimeHardLimit : ViewModel.MaxPrintQuantityAllowed;

		// The quantity rises by one only while below both maxAllowed and 10; with a larger maximum
		// it is pinned at 10. E.g. max 3, quantity 2 → 3; max 3, quantity 3 → unchanged; max 20,
		// quantity 10 → stays 10; max 20, quantity 12 → 10.
		if (ViewModel.PrintQuantity < maxAllowed)
		{
			if (ViewModel.PrintQuantity < OneTimeHardLimit)
			{
				ViewModel.PrintQuantity += 1;
			}
			else
			{
				ViewModel.PrintQuantity = OneTimeHardLimit;
			}
		}

		// hit_limit is true once the quantity reaches maxAllowed; the event is logged on every
		// press, including presses that changed nothing.
		var hitLimit = ViewModel.PrintQuantity >= maxAllowed;
		Telemetry.Log("payment_print_quantity_changed", ("direction", "increase"), ("print_quantity", ViewModel.PrintQuantity), ("max_print_quantity_allowed", maxAllowed), ("hit_limit", hitLimit));
	}

	private void DecreasePrintQuantity()
	{
		// The floor is MinimumPrintPaymentCount but never below 0: with a minimum of 1, a quantity
		// of 1 stays 1, and a negative minimum acts as 0.
		if (ViewModel.PrintQuantity > Math.Max(0, ViewModel.MinimumPrintPaymentCount))
		{
			ViewModel.PrintQuantity -= 1;
		}

		// Logged on every press, including presses blocked at the floor.
		Telemetry.Log("payment_print_quantity_changed", ("direction", "decrease"), ("print_quantity", ViewModel.PrintQuantity), ("minimum_print_payment_count", ViewModel.MinimumPrintPaymentCount));
	}

	private static void ExecuteCommand(ICommand? command)
	{
		// A null command, or one whose CanExecute(null) is false, is skipped without error.
		if (command != null && command.CanExecute(null))
		{
			command.Execute(null);
		}
	}

	private void OnStateChanged()
	{
		// InvokeAsync runs the rerender on the component's dispatcher whichever thread raises the
		// event; the task is not awaited.
		_ = InvokeAsync(StateHasChanged);
	}

	public void Dispose()
	{
		// The handler is detached before the view model is disposed.
		ViewModel.StateChanged -= OnStateChanged;
		ViewModel.Dispose();
	}

	private KioskState BuildRemoteState()
	{
		var state = new KioskState
		{
			Title = ViewModel.PaymentTitleText,
			Subtitle = ViewModel.PaymentSubtitleText,
		};

		// Each enabled product becomes one body line, joined with \n; e.g. name Prints, quantity
		// 2, currency $ and price 5 give "Prints x2: $5.00". With neither option enabled the body
		// is an empty string.
		var bodyLines = new List<string>();
		if (ViewModel.IsDownloadOptionEnabled)
		{
			bodyLines.Add($"{ViewModel.DownloadProductName}: {ViewModel.DownloadCurrency}{ViewModel.DownloadPrice:F2}");
		}
		if (ViewModel.IsPrintOptionEnabled)
		{
			bodyLines.Add($"{ViewModel.PrintProductName} x{ViewModel.PrintQuantity}: {ViewModel.PrintCurrency}{ViewModel.PrintPrice:F2}");
		}
		state.Body = string.Join("\n", bodyLines);

		// Action order follows the screen: quantity controls only when printing is offered, then
		// pay, then back with the same label choice as the on-screen button.
		if (ViewModel.IsPrintOptionEnabled)
		{
			state.Actions.Add(new RemoteAction { Id = "qty_minus", Label = "-", Style = RemoteActionStyle.Secondary });
			state.Actions.Add(new RemoteAction { Id = "qty_plus", Label = "+", Style = RemoteActionStyle.Secondary });
		}
		state.Actions.Add(new RemoteAction { Id = "pay", Label = ViewModel.PayButtonText, Style = RemoteActionStyle.Primary });
		state.Actions.Add(new RemoteAction
		{
			Id = "back",
			Label = ViewModel.IsPaymentStartCancelButtonVisible ? ViewModel.PaymentGoBackText : ViewModel.PaymentQRGoBackText,
			Style = RemoteActionStyle.Secondary,
		});

		return state;
	}

	private async Task<bool> ExecuteRemoteAsync(string actionId, IReadOnlyDictionary<string, string>? args)
	{
		switch (actionId)
		{
			// Quantity actions count as handled only while printing is enabled; otherwise they
			// fall through to false like an unknown id.
			case "qty_minus":
				if (ViewModel.IsPrintOptionEnabled)
				{
					DecreasePrintQuantity();
					return true;
				}
				break;
			case "qty_plus":
				if (ViewModel.IsPrintOptionEnabled)
				{
					IncreasePrintQuantity();
					return true;
				}
				break;
			// pay and back run the same methods as the on-screen buttons, CanExecute check
			// included, and report true even when the command was skipped.
			case "pay":
				await PayAsync();
				return true;
			case "back":
				await GoBackAsync();
				return true;
		}
		return false;
	}
}
