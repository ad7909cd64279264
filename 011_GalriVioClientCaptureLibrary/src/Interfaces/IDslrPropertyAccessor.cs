using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public interface IDslrPropertyAccessor
{
	/// <summary>
	/// Reads one property's current value, its allowed values and whether it is enabled.
	/// </summary>
	DslrPropertySnapshot GetSnapshot(string key);

	/// <summary>
	/// False means the write failed; the default batch method collects such keys.
	/// </summary>
	Task<bool> SetPropertyAsync(string key, string value, CancellationToken ct);

	// Apply N properties in one go. Each adapter overrides this when a
	// batched-are-cheap optimisation exists:
	//   - Canon: batches SetAppVersion + disk-scan settle across the batch
	//            (~1.3 s per property otherwise - if a user changes three
	//             things in one Apply, batching saves 2.6 s).
	//   - Others: default implementation below sets sequentially and
	//             stops-on-first-failure.
	// Overrides MUST return the keys that failed (empty list when the whole
	// batch succeeded). The orchestrator drops failed keys from `handled`
	// before the gphoto2 fallback fires so it gets a second chance.
	public async Task<IReadOnlyList<string>> SetPropertiesAsync(
		IReadOnlyDictionary<string, string> values, CancellationToken ct) {
		var failed = new List<string>();
		foreach (var kvp in values) {
			// Checked before each key, so cancelling leaves earlier keys applied and later ones
			// untouched.
			ct.ThrowIfCancellationRequested();
			// A false result records the key and moves on to the next one.
			if (!await SetPropertyAsync(kvp.Key, kvp.Value, ct).ConfigureAwait(false))
				failed.Add(kvp.Key);
		}
		// Empty when every key succeeded or when values was empty; order follows dictionary
		// enumeration.
		return failed;
	}

	// True when the SDK Av/Tv/M flow expects EdsSetPropertyData(kEdsPropID_Av/Tv)
	// as the PRIMARY write path while the camera is in Manual mode, with PTP as a
	// fallback (this is how Sony Imaging Edge treats exposure writes). Canon
	// adapters return false because their Av/Tv/M flow is proven to require PTP-
	// first + SDK-verify; note that those overrides only describe the write
	// behaviour, NOT where the authoritative Av/Tv/M value is sourced from -
	// that decision (EVF for set-count exposure) lives in the adapter's own
	// getters/setters, gated on each adapter's lens-mount capability. An
	// extension-free body keeps this override-opt-in so semantics can evolve
	// without breaking every adapter.
	public bool PrefersEcInManualMode => true;

	// Whether a higher shutter-speed index is brighter on this body's Manual
	// dial. Canon ladders are 1/x for everything, so len-2 means faster shutter
	// = brighter = len-1. Sony inverts this for all bulb-capable A7 bodies: the
	// body emits "0"=BULB first with faster speeds ascending, so len-2 becomes
	// SLOWER. Used by ManualAdvisorService to mirror the visible shutter
	// marker's "brighter" end onto the body's actual SET_COUNT.
	public bool IsShutterSpeedHigherIdxBrighter => true;

	// Awaits cold-body readiness before a boot-time [Bake] Manual-mode seeding
	// capture or any transport-heavy settings work. Default is a no-op. The
	// Canon adapter overrides it with the SDK's WaitUntilReadyAsync (backed by
	// its multi-second settle + EdsGetEvent reset); Nikon/Sony keep the no-op.
	public Task WaitUntilReadyAsync(CancellationToken ct) {
		// Already completed, so awaiting it returns at once.
		return Task.CompletedTask;
	}
}

public readonly record struct DslrPropertySnapshot(
	string? Value,
	IReadOnlyList<string> Values,
	bool IsEnabled)
{
	/// <summary>
	/// Shared instance with a null value, no choices and disabled.
	/// </summary>
	public static DslrPropertySnapshot Empty { get; } = new(null, Array.Empty<string>(), false);
}
