/*
 * Exposes a template layer through ISessionLayer, reading public instance properties by name
 * through reflection. Lookups, including misses cached as null, are shared across all instances in
 * a static dictionary.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;

namespace GalriVio.Client.SessionManagementLibrary.Models;

[method: DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(BlazorTemplateLayer))]
internal sealed class SessionTemplateLayer(BlazorTemplateLayer layer) : ISessionLayer
{
	private static readonly ConcurrentDictionary<string, PropertyInfo?> Properties = new();

	public string? GetSetting(string name)
	{
		var prop = Properties.GetOrAdd(name, n => typeof(BlazorTemplateLayer).GetProperty(n, BindingFlags.Public | BindingFlags.Instance));
		var value = prop?.GetValue(layer);

		// Invariant culture keeps number formatting independent of the device locale; unknown
		// names and null values both return null.
		return value != null
			? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
			: null;
	}

	public string LayerType => layer.LayerType.ToString();

	public int CaptureIndex => layer.CaptureIndex;
}
