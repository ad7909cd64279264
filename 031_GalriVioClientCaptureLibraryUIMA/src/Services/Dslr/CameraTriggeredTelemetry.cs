/*
 * Reports the camera-triggered capture flow: each public method writes a "[CAMTEL]" line to Trace,
 * then sends the same event with named fields to IAppTelemetry when that service is registered.
 * Every method swallows all exceptions, so reporting cannot break a capture. Support is
 * deduplicated through a static gate shared by all calls in the process. DialWarning sends only
 * when its tracker says a warning was shown.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using System;
using System.Diagnostics;
using Microsoft.Maui.Storage;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

/// <summary>
/// Kamera tetiklemeli çekim akışının telemetrisi — Trace log'a ve uygulama telemetrisine yazar.
/// </summary>
internal static class CameraTriggeredTelemetry
{
	/// <summary>
	/// Desteklenen model/özellik bileşimi başına tek bir destek olayı gönderilir.
	/// </summary>
	private static readonly OncePerKeyGate SupportGate = new();

	/// <summary>
	/// Video çekim sonucu telemetrisi.
	/// </summary>
	public static void VideoResult(string? cameraModel, string result, string stoppedBy, long recordStartLagMs,
		long recordedMs, double maxSeconds, long totalMs, long fileBytes,
		bool liveViewOff, bool dialWarningShown, int errorCode, string? errorMessage)
	{
		// The Trace line leaves out camera model, max seconds, the live-view flag and the error
		// message; those go only to telemetry.
		try
		{
			Trace.WriteLine(
				$"[CAMTEL] camera_trigger_video_result result={result} stopped_by={stoppedBy} " +
				$"record_start_lag_ms={recordStartLagMs} " +
				$"recorded_ms={recordedMs} total_ms={totalMs} file_bytes={fileBytes} " +
				$"dial_warning_shown={dialWarningShown} error_code={errorCode}");

			var telemetry = ServiceHelper.GetService<IAppTelemetry>();
			// Millisecond values are narrowed from long to int and the byte count is widened to
			// double before logging; maxSeconds is sent as given.
			telemetry?.Log("camera_trigger_video_result",
			("camera_model", cameraModel),
			("media", "video"),
			("result", result),
			("stopped_by", stoppedBy),
			("record_start_lag_ms", (int)recordStartLagMs),
			("recorded_ms", (int)recordedMs),
			("max_s", maxSeconds),
			("total_ms", (int)totalMs),
			("file_bytes", (double)fileBytes),
			("live_view_off", liveViewOff),
			("dial_warning_shown", dialWarningShown),
			("error_code", errorCode),
			("error_message", errorMessage));
		}
		catch { }
	}

	/// <summary>
	/// Fotoğraf çekim sonucu telemetrisi.
	/// </summary>
	public static void PhotoResult(string? cameraModel, string? cameraModelId, string? brand, string source, string result,
		long releaseMs, long waitMs, long totalMs, long payloadBytes,
		bool liveViewOff, bool dialWarningShown, string? errorMessage)
	{
		try
		{
			// A null model id or brand prints as an empty value; camera model, dial warning and
			// error message appear only in the telemetry event.
			Trace.WriteLine(
				$"[CAMTEL] camera_trigger_photo_result camera_model_id={cameraModelId ?? ""} brand={brand ?? ""} trigger_source={source} result={result} " +
				$"release_ms={releaseMs} wait_ms={waitMs} total_ms={totalMs} payload_bytes={payloadBytes} " +
				$"live_view_off={liveViewOff}");

			var telemetry = ServiceHelper.GetService<IAppTelemetry>();
			// Uses the same conversions as VideoResult: long timings become int and the payload
			// size becomes double.
			telemetry?.Log("camera_trigger_photo_result",
				("camera_model", cameraModel),
				("camera_model_id", cameraModelId),
				("brand", brand),
				("media", "photo"),
				("trigger_source", source),
				("result", result),
				("release_ms", (int)releaseMs),
				("wait_ms", (int)waitMs),
				("total_ms", (int)totalMs),
				("payload_bytes", (double)payloadBytes),
				("live_view_off", liveViewOff),
				("dial_warning_shown", dialWarningShown),
				("error_message", errorMessage));
		}
		catch { }
	}

	/// <summary>
	/// Bilinen bir kamera modelinin tetikleme desteği; her bileşim için bir kez gönderilir.
	/// </summary>
	public static void Support(string? cameraModel, string? cameraModelId, bool supportsPhoto, bool supportsVideo, bool photographerModeEnabled)
	{
		try
		{
				// The known-model check runs before the gate, so unknown ids never use up a gate
				// key and are never reported.
				if (!CameraTriggeredPhotoTelemetryRules.IsKnownModel(cameraModelId))
					return;

				// The key joins the model id with the three flags, for example
				// "<id>|True|False|True"; changing any flag for the same model produces a new key
				// and one more event.
				if (!SupportGate.TryEnter($"{cameraModelId}|{supportsPhoto}|{supportsVideo}|{photographerModeEnabled}"))
					return;

				Trace.WriteLine(
				$"[CAMTEL] camera_trigger_support camera_model_id={cameraModelId} supports_photo={supportsPhoto} supports_video={supportsVideo} " +
				$"photographer_mode_enabled={photographerModeEnabled}");

			var telemetry = ServiceHelper.GetService<IAppTelemetry>();
			telemetry?.Log("camera_trigger_support",
				("camera_model", cameraModel),
				("camera_model_id", cameraModelId),
				("supports_photo", supportsPhoto),
				("supports_video", supportsVideo),
				("photographer_mode_enabled", photographerModeEnabled));
		}
		catch { }
	}

		/// <summary>
		/// Kamera çevirme düğmesi uyarısının telemetrisi; uyarı gösterilmediyse gönderilmez.
		/// </summary>
		public static void DialWarning(string? cameraModel, string captureMode,
				DialWarningTracker tracker, string outcome)
		{
			try
			{
				// If no warning appeared, nothing is sent, including the outcome.
				if (!tracker.WarningShown) return;

				// The duration is measured up to the current UTC time, and resolved is reported as
				// the inverse of WarningActive, so a warning still showing at this point counts as
				// unresolved.
				int warningMs = (int)tracker.WarningDuration(DateTimeOffset.UtcNow).TotalMilliseconds;
				Trace.WriteLine(
					$"[CAMTEL] camera_trigger_dial_warning capture_mode={captureMode} warning_ms={warningMs} " +
					$"resolved={!tracker.WarningActive} outcome={outcome}");

				var telemetry = ServiceHelper.GetService<IAppTelemetry>();
				telemetry?.Log("camera_trigger_dial_warning",
					("camera_model", cameraModel),
					("capture_mode", captureMode),
					("warning_ms", warningMs),
				("resolved", !tracker.WarningActive),
				("outcome", outcome));
			}
			catch { }
		}
	}
