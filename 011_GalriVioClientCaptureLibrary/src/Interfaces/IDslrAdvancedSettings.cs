using GalriVio.CaptureLibrary.Core.Models.Api;
using GalriVio.Client.CaptureLibrary.Enums;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Exposes a fixed set of named settings as descriptors, with any remaining ones in
/// AdvancedProperties.
/// </summary>
public interface IDslrAdvancedSettings {
	DslrSettingDescriptor Iso { get; }
	DslrSettingDescriptor ShutterSpeed { get; }
	DslrSettingDescriptor Aperture { get; }
	DslrSettingDescriptor WhiteBalance { get; }
	DslrSettingDescriptor ExposureCompensation { get; }
	DslrSettingDescriptor FocusMode { get; }
	DslrSettingDescriptor ImageQuality { get; }
	DslrSettingDescriptor MeteringMode { get; }
	DslrSettingDescriptor Mode { get; }
	IReadOnlyList<DslrSettingDescriptor> AdvancedProperties { get; }
	bool HasAnyCapability { get; }
	bool RequiresLiveViewPauseForRefresh { get; }
	/// <summary>
	/// Keys that could not be applied come back in the result's Failed list.
	/// </summary>
	Task<DslrApplyResult> ApplyChangesAsync(
		IReadOnlyDictionary<string, string> stagedValues,
		CancellationToken ct = default,
		// True when the caller already arranged the Live View pause/resume wrap
		// for this apply batch.
		bool skipLiveViewPause = false);
	Task RefreshAsync(CancellationToken ct = default);
	/// <summary>
	/// Raised when settings change, so consumers can re-read the descriptors.
	/// </summary>
	event EventHandler SettingsChanged;
	/// <summary>
	/// Null when no battery level is available; callers must handle the missing reading.
	/// </summary>
	int? BatteryLevel { get; }
	CameraPowerSource PowerSource { get; }

	// --- Ceiling extensions -------------------------------------------------
	// Default implementations return "not supported" stubs so adding these
	// to the contract doesn't break non-Canon implementations.
	// Canon adapter overrides them with real values.

	// Raw camera mode integer (e.g. 0=P, 1=Av, 2=Tv, 3=M, 4=Bulb) from
	// kEdsPropID_AEMode. Null when unavailable (Nikon/Sony/Auto adapters).
	int? RawModeValue => null;

	// Raw dial position integer from kEdsPropID_DrivePowerDialPosition.
	// Null when camera doesn't support this property or value is unavailable.
	int? RawDialPositionValue => null;

	// True when one or more property reads fell back to SDCard storage due to
	// a hardware read error (e.g. Shutter value byte 0xFF on EOS R7).
	// UI should show a "Using card settings" badge and disable mode chips.
	bool CardFallbackActive => false;

	// Non-null when Live View cannot be started (e.g. "Shooting mode Bulb").
	// UI should show this as an info banner instead of 0 fps.
	string? LiveViewBlockReason => null;
}
