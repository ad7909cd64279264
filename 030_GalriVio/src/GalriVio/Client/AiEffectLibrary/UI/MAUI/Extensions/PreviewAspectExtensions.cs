using System;
using System.Globalization;

using GalriVio.Client.FileManagementLibrary.Models.Entities;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Extensions;

// Önizleme kartının, görselin tamamı görünecek şekilde yerleşmesini sağlamak için kullanılır:
// görsel yataysa kart da yatay olur, dikeyse (veya kareyse) dikey kalır.
public static class PreviewAspectExtensions
{
	private const double MinRatio = 0.5d;
	private const double MaxRatio = 3d;

	/// <summary>
	/// Returns null for null media or a zero side. A square image counts as portrait because the
	/// comparison is strict.
	/// </summary>
	public static string? PreviewOrientation(this MediaLocalEntity media)
	{
		if (media is null || media.Width == 0u || media.Height == 0u) return null;
		return media.Width > media.Height ? "landscape" : "portrait";
	}

	public static string? PreviewAspectStyle(this MediaLocalEntity media)
	{
		if (media is null || media.Width == 0u || media.Height == 0u) return null;
		// The ratio is clamped to 0.5–3, so 4000×1000 gives "--ae-ar:3" and 1000×3000 gives
		// "--ae-ar:0.5".
		var ratio = Math.Clamp((double)media.Width / media.Height, MinRatio, MaxRatio);
		return "--ae-ar:" + ratio.ToString("0.####", CultureInfo.InvariantCulture);
	}
}
