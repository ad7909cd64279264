using GalriVio.Client.PrintLibrary.Enums;

namespace GalriVio.Client.PrintLibrary.Models;

/// <summary>
/// Result of one local print: success, the code, and the message shown when it failed.
/// </summary>
public sealed record PrintResult(bool Success, PrintLocalResultCode Code, string? ErrorMessage);
