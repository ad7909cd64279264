using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

#nullable enable

/// <summary>
/// Generated ColorAnimation extensions for <see cref="TimePicker" />
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "15.0.0.0")]
[ExcludeFromCodeCoverage]
static class ColorAnimationExtensions_TimePicker
{
	/// <summary>
	/// Custom animation that lerps <see cref="ITextStyle.TextColor" /> of <see cref="TimePicker" />
	/// </summary>
	/// <param name="element">The element that we are acting upon.</param>
	/// <param name="color">Target Color</param>
	/// <param name="rate">The rate (in frames per second) to update the animation.</param>
	/// <param name="length">The length of the animation.</param>
	/// <param name="easing">The easing that defines the curve of the animation.</param>
	/// <param name="token">Cancellation token that can be called whenever the upcoming animation has to be cancelled.</param>
	/// <returns>A <see cref="Task" /> that represents the asynchronous animation (which is in this case the number of fired <see cref="Action" />s during <paramref name="length" />). 
	/// This value will be <see langword="true" /> if the animation is successfully completed without any problem otherwise <see langword="false" />.</returns>
	/// <exception cref="TaskCanceledException">The asynchronous animation has been cancelled.</exception>
	/// <exception cref="ArgumentException"><paramref name="element"/> doesn't implement <see cref="ITextStyle"/></exception>
	public static Task<bool> TextColorTo(this TimePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null, CancellationToken token = default)
	{
		// A cancelled token throws here, ahead of the null and type checks.
		token.ThrowIfCancellationRequested();

		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));
		}

		// Each channel's start value is read from the current TextColor when the child animations
		// are created below, so null is swapped for transparent first. The fade then starts at
		// alpha zero.
		element.TextColor ??= Colors.Transparent;
		TaskCompletionSource<bool> animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			// Each child covers 0 to 1 of the parent, so red, green, blue and alpha share one
			// timeline and end at the same moment.
			var animation = new Animation
			{
				{ 0, 1, CreateRedAnimation(element, color.Red) },
				{ 0, 1, CreateGreenAnimation(element, color.Green) },
				{ 0, 1, CreateBlueAnimation(element, color.Blue) },
				{ 0, 1, CreateAlphaAnimation(element, color.Alpha) }
			};

			animation.Commit(
				element,
				nameof(TextColorTo),
				rate,
				length,
				easing,
				(d, b) => animationCompletionSource.SetResult(true),
				null);
		}
		catch (ArgumentException argumentException)
		{
			// Argument errors during setup are traced and reported as false, so the caller gets a
			// completed task rather than an exception.
			Trace.WriteLine($"{argumentException.GetType().Name} thrown in {typeof(ColorAnimationExtensions_TimePicker).FullName}: {argumentException.Message}");
			animationCompletionSource.SetResult(false);
		}

		// WaitAsync only stops the caller waiting. The animation goes on running on the element
		// after cancellation.
		return animationCompletionSource.Task.WaitAsync(token);
	}

	internal static Animation CreateRedAnimation(TimePicker element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation CreateGreenAnimation(TimePicker element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation CreateBlueAnimation(TimePicker element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	/// <summary>
	/// WithAlpha takes a float, so the double tick value is narrowed. The start alpha is captured
	/// once, when this animation is created.
	/// </summary>
	internal static Animation CreateAlphaAnimation(TimePicker element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
}
