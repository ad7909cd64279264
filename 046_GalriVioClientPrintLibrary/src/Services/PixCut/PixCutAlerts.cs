using System.Globalization;
using System.Text.Json;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>One alert or error code reported by the printer, with the text shown for it.</summary>
public sealed record PixCutAlert(int Code, string Description, bool Recoverable);

/// <summary>
/// Reads the printer-state-alerts value and turns alert codes into text. The value is a list of
/// numbers separated by ':' (or other non-digits); "::0" means no alert, so 0 is never a code.
/// </summary>
public static class PixCutAlerts
{
    /// <summary>
    /// Codes the operator can clear on the printer itself, so a job keeps waiting on them. No
    /// code is known to be recoverable yet; each one ends the job.
    /// </summary>
    public static IReadOnlySet<int> RecoverableCodes { get; } = new HashSet<int>();

    /// <summary>
    /// Positive codes in the order reported, without repeats. A missing value gives an empty list.
    /// </summary>
    public static IReadOnlyList<int> ParseCodes(JsonElement? alerts)
    {
        var codes = new List<int>();
        if (alerts is not { } value)
            return codes;

        void Add(int code)
        {
            if (code > 0 && !codes.Contains(code)) codes.Add(code);
        }

        switch (value.ValueKind)
        {
            case JsonValueKind.Number:
                if (value.TryGetInt32(out int n)) Add(n);
                break;
            case JsonValueKind.String:
                foreach (string part in SplitDigits(value.GetString() ?? ""))
                    if (int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out int c)) Add(c);
                break;
            case JsonValueKind.Array:
                foreach (var item in value.EnumerateArray())
                    foreach (int c in ParseCodes(item)) Add(c);
                break;
        }
        return codes;
    }

    private static IEnumerable<string> SplitDigits(string text)
    {
        int start = -1;
        for (int i = 0; i <= text.Length; i++)
        {
            bool digit = i < text.Length && char.IsAsciiDigit(text[i]);
            if (digit && start < 0) start = i;
            else if (!digit && start >= 0)
            {
                yield return text[start..i];
                start = -1;
            }
        }
    }

    public static PixCutAlert Describe(int code) =>
        new(code, $"printer alert {code}", RecoverableCodes.Contains(code));

    /// <summary>All codes as one line, "none" for an empty list.</summary>
    public static string DescribeAll(IReadOnlyList<int> codes) =>
        codes.Count == 0 ? "none" : string.Join("; ", codes.Select(c => Describe(c).Description));
}
