namespace Microsoft.Maui.Controls;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core.Extensions;
using System.CodeDom.Compiler;

[ExcludeFromCodeCoverage]
[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "15.0.0.0")]
static class ColorAnimationExtensions_TimePicker
{
	public static Task<bool> TextColorTo(this TimePicker element,  Microsoft.Maui.Graphics.Color color, uint rate = 16, uint length = 250, Easing? easing = null,    CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));
		}

		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();

			animation.Add(0,1, CreateTextColorRedAnimation(element, color.Red));

			animation.Add(0,1, CreateTextColorGreenAnimation(element, color.Green));

			animation.Add(0,1, CreateTextColorBlueAnimation(element, color.Blue));

			animation.Add(0,1, CreateTextColorAlphaAnimation(element, color.Alpha));


			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
			{
				animationCompletionSource.SetResult(true);
			});
		}
		catch(ArgumentException ex)
		{
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_TimePicker).FullName}: {ex.Message}");

			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task.WaitAsync(token);
	}

	internal static Animation CreateTextColorRedAnimation(TimePicker element, float targetRed)
	{
		return new Animation((v) => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);
	}

	internal static Animation CreateTextColorGreenAnimation(TimePicker element, float targetGreen)
	{
		return new Animation((v) => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);
	}

	internal static Animation CreateTextColorBlueAnimation(TimePicker element, float targetBlue)
	{
		return new Animation((v) => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);
	}

	internal static Animation CreateTextColorAlphaAnimation(TimePicker element, float targetAlpha)
	{
		return new Animation((v) => element.TextColor = element.TextColor.WithAlpha((float)v),  element.TextColor.Alpha, targetAlpha);
	}

}
