using System.ComponentModel;
using System.Reflection;
using System.Text.Json;

namespace GalriVio.Client.SettingsLibrary.Helpers;

/// <summary>
/// Genéric enum parse helper — Description attribute ve ToString eşlemeleri.
/// Bir enum tipi için reflection map'lerini ilk kullanımda bir kez oluşturur; sonraki parse'lar
/// O(1) dictionary lookup'tır (Description via Field yansıma).
/// </summary>
internal static class EnumHelper<T> where T : struct, Enum
{
    /// <summary>
    /// Enum değerinin adıyla (case-insensitive) eşleşen tablosu — <c>ToString()</c>.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, T> NameMap;

    /// <summary>
    /// <see cref="DescriptionAttribute"/> varsa Description; yoksa <c>ToString()</c>.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, T> DescriptionMap;

    /// <summary>
    /// Runs once per T. Names, and separately descriptions, must be distinct per T ignoring case,
    /// and values must not alias. Otherwise ToDictionary throws and the type initializer fails for
    /// that T.
    /// </summary>
    static EnumHelper()
    {
        var enumType = typeof(T);
        var values = Enum.GetValues(enumType).Cast<T>();

        NameMap = values.ToDictionary(v => v.ToString(), v => v, StringComparer.OrdinalIgnoreCase);
        DescriptionMap = values.ToDictionary(
            v => GetDescription(v, enumType),
            v => v,
            StringComparer.OrdinalIgnoreCase);
    }

    private static string GetDescription(T value, Type enumType)
    {
        // Falls back to the member name when the field or attribute is missing, so every value
        // gets a description key.
        var field = enumType.GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? value.ToString();
    }
}

public static class EnumParsing
{
    /// <summary>
    /// <see cref="DescriptionAttribute"/> veya enum adı üzerinden (case-insensitive) çözümleme;
    /// bulunamazsa false.
    /// </summary>
    public static bool TryParse<T>(string value, out T result) where T : struct, Enum
    {
        // result is default(T) whenever false is returned.
        result = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Names are checked before descriptions. For a member Foo described as "Bar", both "foo"
        // and "bar" resolve to Foo.
        return EnumHelper<T>.NameMap.TryGetValue(value, out result)
               || EnumHelper<T>.DescriptionMap.TryGetValue(value, out result);
    }

    /// <summary>
    /// Settings'te bir enum değerinin nasıl saklandığı instrumental helper: <c>JObject</c>
    /// halinde <c>Value</c>/<c>DisplayText</c> alanları; JSON metninde aynı alanlar;
    /// düz string enum adı veya <see cref="DescriptionAttribute"/> (case-insensitive).
    /// </summary>
    public static T GetEnumFromSettings<T>(object obj, T defaultValue) where T : struct, Enum
    {
        // Never throws: any failure ends in defaultValue.
        try
        {
            // JObject is matched by type name and read through its string indexer by reflection,
            // so no Newtonsoft type is referenced here. Value is tried before DisplayText.
            if ((obj?.GetType().FullName ?? string.Empty) == "Newtonsoft.Json.Linq.JObject")
            {
                try
                {
                    var indexer = obj!.GetType().GetProperty("Item");
                    object valueToken = indexer?.GetValue(obj, new object[] { "Value" });
                    object displayTextToken = indexer?.GetValue(obj, new object[] { "DisplayText" });
                    string strValue = valueToken?.ToString();
                    string displayText = displayTextToken?.ToString();
                    if (TryParse(strValue, out T val)) return val;
                    if (TryParse(displayText, out val)) return val;
                }
                catch { }
            }

            // Also reached after a failed JObject read. A JObject's ToString is its JSON text,
            // which the brace branch below parses again.
            string rawText = (obj as string) ?? obj?.ToString() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(rawText)) return defaultValue;

            // GetString throws for non-string values such as numbers; the outer catch then returns
            // defaultValue.
            if (rawText.TrimStart().StartsWith("{"))
            {
                using var doc = JsonDocument.Parse(rawText);
                var root = doc.RootElement;
                if (root.TryGetProperty("Value", out var vElem) && TryParse(vElem.GetString(), out T v)) return v;
                if (root.TryGetProperty("DisplayText", out var dElem) && TryParse(dElem.GetString(), out T d)) return d;
            }

            // Plain name or description text, for example "landscape" for
            // OutputOrientation.Landscape.
            if (TryParse(rawText, out T parsed)) return parsed;
        }
        catch { }
        return defaultValue;
    }
}
