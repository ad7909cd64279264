using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

#nullable enable

/// <summary>
/// Generated ColorAnimation extensions for <see cref="SearchBar" />
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "15.0.0.0")]
[ExcludeFromCodeCoverage]
static class ColorAnimationExtensions_SearchBar
{
	/// <summary>
	/// Custom animation that lerps <see cref="ITextStyle.TextColor" /> of <see cref="SearchBar" />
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
	public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16, uint length = 250, Easing? easing = null, CancellationToken token = default)
	{
		// Cancellation is checked before validation, so an already-cancelled token throws even
		// when the element is null.
		token.ThrowIfCancellationRequested();

		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));
		}

		// The channel animations take their start values from the current colour's components, so
		// a null colour is replaced first. Starting from transparent means the text fades in from
		// zero alpha.
		element.TextColor ??= Colors.Transparent;
		TaskCompletionSource<bool> animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			// All four channels span the whole 0 to 1 range of the parent, so they move in step
			// and finish together.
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
			// An ArgumentException from building or committing the animation is logged and turned
			// into a false result instead of being thrown.
			Trace.WriteLine($"{argumentException.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {argumentException.Message}");
			animationCompletionSource.SetResult(false);
		}

		// Cancelling the token ends the wait with a TaskCanceledException, but the animation
		// itself keeps running.
		return animationCompletionSource.Task.WaitAsync(token);
	}

	/// <summary>
	/// Each tick copies the current colour with only red changed, so values that sibling animations
	/// wrote to the other channels are kept.
	/// </summary>
	internal static Animation CreateRedAnimation(SearchBar element, float targetRed)
		=> new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);

	internal static Animation CreateGreenAnimation(SearchBar element, float targetGreen)
		=> new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);

	internal static Animation CreateBlueAnimation(SearchBar element, float targetBlue)
		=> new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);

	internal static Animation CreateAlphaAnimation(SearchBar element, float targetAlpha)
		=> new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
}
