/*
 * Reads a public instance property of a template entity by name as an invariant-culture string,
 * returning null when the property is missing or its value is null; lookups are cached per name,
 * misses included.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;

namespace GalriVio.Client.SessionManagementLibrary.Models;

internal static class SessionTemplateSettings
{
	private static readonly ConcurrentDictionary<string, PropertyInfo?> Properties = new();

	[DynamicDependency(DynamicallyAccessedMemberTypes.PublicProperties, typeof(TemplateLocalEntity))]
	public static string? Get(TemplateLocalEntity template, string name)
	{
		var prop = Properties.GetOrAdd(name, n => typeof(TemplateLocalEntity).GetProperty(n, BindingFlags.Public | BindingFlags.Instance));
		var value = prop?.GetValue(template);

		return value != null
			? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
			: null;
	}
}
