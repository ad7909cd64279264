/*
 * Immutable outcome of a single capture, reporting whether it worked and, on success, where the
 * image went or its bytes.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Enums;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public sealed record CaptureResult(
	bool Success,
	CaptureResultCode ResultCode,
	CaptureDeviceInfo DeviceInfo,
	CaptureMode Mode,
	string? SavedPath,
	byte[]? Payload,
	DateTimeOffset TakenAt,
	string ErrorMessage = "")
{
	/// <summary>
	/// Fills the fields for a user cancel: not successful, photo mode, no path or payload, stamped
	/// with the local time now.
	/// </summary>
	public static CaptureResult CanceledByUser(CaptureDeviceInfo deviceInfo) =>
		new(
			Success: false,
			ResultCode: CaptureResultCode.CanceledByUser,
			DeviceInfo: deviceInfo,
			Mode: CaptureMode.Photo,
			SavedPath: null,
			Payload: null,
			TakenAt: DateTimeOffset.Now,
			ErrorMessage: "Capture canceled by user.");
}
