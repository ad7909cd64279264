/*
 * Carries DSLR settings to callers and reports how applying changes and AI analysis went.
 */
using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Enums;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public sealed record DslrSettingDescriptor(
	string Key,
	string DisplayNameKey,
	IReadOnlyList<string> AvailableValues,
	string? CurrentValue,
	bool IsReadOnly = false);

public sealed class DslrApplyResult
{
	/// <summary>
	/// False when any key failed or any error message is set, even an empty one.
	/// </summary>
	public bool Success => Failed.Count == 0 && ErrorMessage is null;
	public string? ErrorMessage { get; init; }
	/// <summary>
	/// Starts empty, so failed keys can be added without a null check.
	/// </summary>
	public List<string> Failed { get; init; } = [];
}

public sealed class DslrAiAnalysisResult
{
	public bool Success { get; init; }
	public Dictionary<string, CameraSettingSuggestion>? Suggestions { get; init; }
	public string? OverallReasoning { get; init; }
	public DslrAiAnalysisError Error { get; init; }
	public string? ErrorMessage { get; init; }
}
