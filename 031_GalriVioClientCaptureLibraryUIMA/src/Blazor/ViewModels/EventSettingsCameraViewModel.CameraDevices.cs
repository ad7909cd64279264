/*
 * Handles camera events for the event camera-settings screen and builds the add-camera picker.
 * Connection, reconnect and DSLR-settings events are moved onto the main thread, where they raise
 * property changes and log telemetry. Preview frames update a freshness timestamp and go to the
 * MJPEG server on a background task, with at most one push in flight. Opening the picker
 * enumerates devices into built-in, USB, virtual and desktop groups plus a separate GoPro list,
 * and starts a timer that refreshes GoPro logs. Camera errors are throttled per message before a
 * toast is shown, and removing a camera rescans the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.CaptureLibrary.Diagnostics;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;

public partial class EventSettingsCameraViewModel
{
	/// <summary>
	/// Notifies every DSLR-derived property, then shows the low-battery toast once per low episode.
	/// The latch re-arms only at a level of 30 or more, so a level that leaves the low state but
	/// stays under 30 does not repeat the toast.
	/// </summary>
	private void OnDslrSettingsChanged(object? sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			OnPropertyChanged("AdvancedModeDescriptor");
			OnPropertyChanged("AdvancedDescriptors");
			OnPropertyChanged("HasAdvancedDslrSettings");
			OnPropertyChanged("DslrBatteryLevel");
			OnPropertyChanged("IsDslrBatteryLow");
			OnPropertyChanged("LiveViewBlockNotice");

			if (IsDslrBatteryLow && !_lowBatteryToastShown && _toast != null)
			{
				_lowBatteryToastShown = true;
				// A missing level formats as 0 in the message.
				var level = DslrBatteryLevel.GetValueOrDefault();
				var template = _l10n?.Text("DslrLowBattery", "Capture")
					?? "Camera battery low ({0}%) — please charge or replace before shooting";
				_toast.Show(string.Format(template, level), null, ToastType.Warning, 8000);
				// Returning here skips the re-arm check, so the latch stays set for this
				// notification.
				return;
			}

			if (DslrBatteryLevel is int batteryLevel && batteryLevel >= 30)
			{
				_lowBatteryToastShown = false;
			}
		});
	}

	private void OnDeviceConnectionChanged(object? sender, DeviceEventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			OnPropertyChanged("ConnectedCamera");
			if (IsAddCameraModalOpen)
			{
				// The faulted-only continuation observes a failed refresh, so its exception is not
				// left unobserved.
				RefreshCameraListAsync().ContinueWith(_ => { }, TaskContinuationOptions.OnlyOnFaulted);
			}
			if (_captureService?.SelectedCamera == null)
			{
				_wasDisconnected = true;
			}
			_telemetry?.Log("camera_connection_state_changed", new (string, object)[]
			{
				("connected", _captureService?.SelectedCamera != null),
				("is_reconnecting", _captureService?.IsReconnecting ?? false),
				("camera_type", CameraTypeTag(ConnectedCamera)),
				("live_view_ready", IsLiveViewReady),
				("frames_since_start", Volatile.Read(ref _onPreviewFrameCount)),
			});
		});
	}

	private void OnReconnectStateChanged(object? sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged("ConnectedCamera"));
	}

	/// <summary>
	/// Ready means a preview frame arrived within LiveViewFreshnessTicks of now; 0 ticks is the
	/// sentinel for no frame since the last reset.
	/// </summary>
	private bool IsLiveViewReady
	{
		get
		{
			var lastTicks = Volatile.Read(ref _lastPreviewFrameTicks);
			if (lastTicks == 0L)
			{
				return false;
			}
			return DateTime.UtcNow.Ticks - lastTicks < LiveViewFreshnessTicks;
		}
	}

	/// <summary>
	/// Zeroing the count makes the next frame count as the first again, so the live-view-ready
	/// telemetry fires once more.
	/// </summary>
	private void ResetLiveViewReadiness()
	{
		Volatile.Write(ref _lastPreviewFrameTicks, 0L);
		Volatile.Write(ref _onPreviewFrameCount, 0);
	}

	private void OnPreviewFrame(object? sender, PreviewFrame frame)
	{
		// The atomic increment lets exactly one caller see count 1, even when frames arrive on
		// several threads.
		var count = Interlocked.Increment(ref _onPreviewFrameCount);
		Volatile.Write(ref _lastPreviewFrameTicks, DateTime.UtcNow.Ticks);

		if (count == 1)
		{
			_telemetry?.Log("camera_live_view_ready", new (string, object)[]
			{
				("camera_type", CameraTypeTag(ConnectedCamera)),
				("power_source", DslrPowerSourceTag),
				("battery_level", DslrBatteryLevel),
				("width", frame.Width),
				("height", frame.Height),
				("live_sessions", CameraResourceCounters.LiveSessions),
				("live_devices", CameraResourceCounters.LiveDevices),
				("live_preview_readers", CameraResourceCounters.LivePreviewReaders),
				("orphaned_calls", CameraResourceCounters.OrphanedCalls),
				("probe_failures", CameraResourceCounters.ProbeFailures),
			});
		}

		// This gate allows one push at a time. Frames that arrive while a push is running are
		// counted and dropped rather than queued, so a slow server cannot build a backlog.
		if (Interlocked.CompareExchange(ref _pushingFrame, 1, 0) != 0)
		{
			_pushSkipCount++;
			return;
		}
		_pushCount++;

		var data = frame.Data;
		// A DataLength of 0 or less means the whole buffer is used.
		var dataLen = frame.DataLength > 0 ? frame.DataLength : data.Length;
		var width = frame.Width;
		var height = frame.Height;
		_ = Task.Run(() => PushFrame(data, dataLen, width, height));
	}

	private void PushFrame(byte[] data, int dataLen, int width, int height)
	{
		try
		{
			_mjpegServer?.PushFrame(data, dataLen);
		}
		finally
		{
			// Releasing the gate in finally matters: if a throwing push left it at 1, every later
			// frame would be dropped.
			Interlocked.Exchange(ref _pushingFrame, 0);
		}
	}

	public bool IsRefreshingCameraList => Volatile.Read(ref _cameraEnumerationInFlight) != 0;

	public async Task OpenAddCameraModalAsync()
	{
		// Single-flight guard. A second caller only flags a rescan and returns without waiting.
		// Any number of requests during a scan collapse into one extra pass of the loop below.
		if (Interlocked.CompareExchange(ref _cameraEnumerationInFlight, 1, 0) != 0)
		{
			Volatile.Write(ref _cameraRescanPending, 1);
			return;
		}
		try
		{
			OnPropertyChanged("IsRefreshingCameraList");
			do
			{
				await OpenAddCameraModalCoreAsync();
			}
			while (Interlocked.Exchange(ref _cameraRescanPending, 0) != 0);
		}
		finally
		{
			// Cleared in finally so a failed enumeration does not block every later refresh.
			Volatile.Write(ref _cameraEnumerationInFlight, 0);
			OnPropertyChanged("IsRefreshingCameraList");
		}
	}

	private async Task OpenAddCameraModalCoreAsync()
	{
		// The list is emptied before enumerating, so the open picker shows no stale devices during
		// the scan.
		AvailableCameraGroups = new List<AvailableCameraGroup>();
		IsAddCameraModalOpen = true;
		StartGoProLogPolling();
		// Without a capture service the picker stays open and empty.
		if (_captureService == null)
		{
			return;
		}

		var all = (await _captureService.EnumerateAllAsync(default)).ToList();
		var addedIds = _captureService.GetAddedCameraIds().ToHashSet();
		var activeId = _captureService.SelectedCamera?.Id?.UniqueId;
		var groups = new List<AvailableCameraGroup>();

		// Webcams with unsupported virtual names are dropped. Each remaining webcam then lands in
		// exactly one of the virtual, built-in or USB lists.
		var webcams = all
			.Where(c => c.DeviceType.Value == "Webcam" && !CaptureServiceBase.IsUnsupportedVirtualCamera(c.Name))
			.ToList();
		var virtualCams = webcams.Where(c => IsVirtualCamera(c.UniqueId)).ToList();
		var physicalCams = webcams.Where(c => !IsVirtualCamera(c.UniqueId)).ToList();
		var builtInCams = physicalCams.Where(c => IsBuiltInCamera(c.Name, c.UniqueId)).ToList();
		var usbCams = physicalCams.Where(c => !IsBuiltInCamera(c.Name, c.UniqueId)).ToList();

		CameraLogHub.Log(
			$"[CameraVM] AddCameraModal groups: all={all.Count} webcams={webcams.Count} " +
			$"builtIn={builtInCams.Count} usb={usbCams.Count} virtual={virtualCams.Count} | " +
			$"usbNames=[{string.Join(", ", usbCams.Select(c => c.Name))}] " +
			$"builtInNames=[{string.Join(", ", builtInCams.Select(c => c.Name))}]");

		// Each item records whether its id is already added to the event and whether it is the
		// active camera.
		AvailableCameraItem ToItem(CaptureDeviceInfo c, string detail, string iconType) =>
			new AvailableCameraItem(c.UniqueId, c.Name, detail, iconType, addedIds.Contains(c.UniqueId), c.UniqueId == activeId);

		var builtInItems = builtInCams
			.Select(c => ToItem(c, _l10n?["BuiltInCamera"] ?? "Built-in Camera", "local"))
			.ToList();
		if (builtInItems.Count > 0)
		{
			groups.Add(new AvailableCameraGroup(_l10n?["BuiltInCameras"] ?? "Built-in Cameras", builtInItems, null));
		}

		// DSLRs come after the USB webcams in the USB group; their DeviceType is null-checked
		// here, unlike in the webcam filter.
		var dslrCams = all.Where(c => c.DeviceType?.Value == "DSLR").ToList();
		var usbItems = usbCams
			.Select(c => ToItem(c, _l10n?["UsbWebcam"] ?? "USB Webcam", "local"))
			.Concat(dslrCams.Select(c => ToItem(c, _l10n?["UsbCameraDslr"] ?? "USB Camera (DSLR)", "local")))
			.ToList();
		if (usbItems.Count > 0)
		{
			groups.Add(new AvailableCameraGroup(_l10n?["UsbCameras"] ?? "USB Cameras", usbItems, null));
		}

		if (virtualCams.Count > 0)
		{
			groups.Add(new AvailableCameraGroup(
				_l10n?["VirtualCameras"] ?? "Virtual Cameras",
				virtualCams.Select(c => ToItem(c, _l10n?["VirtualCamera"] ?? "Virtual camera (OBS, etc.)", "local")).ToList(),
				null));
		}

		// GoPros are exposed through their own property and not as a group.
		var goProCams = all.Where(c => c.DeviceType?.Value == "GoPro").ToList();
		GoProCameras = goProCams
			.Select(c => ToItem(c, _l10n?["GoProBluetooth"] ?? "GoPro · Bluetooth", "remote"))
			.ToList();

		var desktopSources = all.Where(c => c.DeviceType?.Value == "DesktopEditing").ToList();
		if (desktopSources.Count > 0)
		{
			groups.Add(new AvailableCameraGroup(
				_l10n?["DesktopEditing"] ?? "Desktop Editing",
				desktopSources.Select(c => ToItem(c, _l10n?["ImportFromFile"] ?? "Import from file", "desktop")).ToList(),
				null));
		}

		AvailableCameraGroups = WithBusyDslrNote(groups);
	}

	private void OnCaptureServiceCameraError(object? sender, Exception ex)
	{
		// Throttling example: error "X" shows a toast, and two more "X" within the cooldown are
		// counted and dropped. The next "X" after the cooldown logs repeat_count 2 and resets the
		// count. The cooldown runs from the last reported error, not the last one seen.
		var code = ex.Message ?? string.Empty;
		var now = DateTime.UtcNow;
		if (code == _lastCameraErrorCode && now - _lastCameraErrorAtUtc < CameraErrorToastCooldown)
		{
			if (_suppressedCameraErrorCode != code)
			{
				_suppressedCameraErrorCode = code;
				_suppressedCameraErrorCount = 0;
			}
			_suppressedCameraErrorCount++;
			return;
		}

		// A suppressed count only carries over when it belongs to this same message.
		var repeatCount = _suppressedCameraErrorCode == code ? _suppressedCameraErrorCount : 0;
		_suppressedCameraErrorCode = null;
		_suppressedCameraErrorCount = 0;

		// Telemetry failures are swallowed so the throttle state and the toast still go ahead.
		try
		{
			var cause = ex.InnerException;
			var camera = ConnectedCamera;
			_telemetry?.Log("camera_error", new (string, object)[]
			{
				("code", code),
				("repeat_count", repeatCount),
				("cause_type", cause?.GetType().Name ?? ""),
				("cause_hresult", cause == null ? "" : $"0x{(uint)cause.HResult:X8}"),
				("cause_detail", TelemetryScrub.Scrub(cause?.Message ?? ex.Message ?? "")),
				("camera_type", CameraTypeTag(camera)),
				("camera_model", camera?.Name ?? ""),
				("live_sessions", CameraResourceCounters.LiveSessions),
				("live_devices", CameraResourceCounters.LiveDevices),
				("live_preview_readers", CameraResourceCounters.LivePreviewReaders),
				("orphaned_calls", CameraResourceCounters.OrphanedCalls),
				("probe_failures", CameraResourceCounters.ProbeFailures),
				("self_restarts", CameraResourceCounters.SelfRestarts),
			});
		}
		catch
		{
		}

		_lastCameraErrorCode = code;
		_lastCameraErrorAtUtc = now;
		if (_toast == null)
		{
			return;
		}
		// The error event may arrive off the UI thread, so the toast is shown on the main thread.
		MainThread.BeginInvokeOnMainThread(() => ShowCameraErrorToast(ex));
	}

	private void StartGoProLogPolling()
	{
		// Does nothing without a GoPro service or when the timer already runs. The 800 ms timer
		// fires on a pool thread, skips ticks while the picker is closed and marshals the
		// notification.
		if (_goProService == null || _goProLogPollTimer != null)
		{
			return;
		}
		_goProLogPollTimer = new Timer(_ =>
		{
			if (!IsAddCameraModalOpen)
			{
				return;
			}
			MainThread.BeginInvokeOnMainThread(() => OnPropertyChanged("RecentGoProLogs"));
		}, null, TimeSpan.FromMilliseconds(800), TimeSpan.FromMilliseconds(800));
	}

	private void StopGoProLogPolling()
	{
		_goProLogPollTimer?.Dispose();
		_goProLogPollTimer = null;
	}

	public async void AddCamera(string id, string name, string detail, string iconType, bool wasAdded = false)
	{
		if (_captureService == null)
		{
			return;
		}
		// The id match is case-insensitive.
		var camera = _captureService.AllCameraList.FirstOrDefault(x => x.UniqueId.Equals(id, StringComparison.OrdinalIgnoreCase));
		if (camera == null)
		{
			return;
		}
		if (CaptureServiceBase.IsUnsupportedVirtualCamera(camera.Name))
		{
			_telemetry?.Log("camera_unsupported_blocked", new (string, object)[]
			{
				("camera_name", name),
				("icon_type", iconType),
			});
			return;
		}

		_telemetry?.Log("camera_selected", new (string, object)[]
		{
			("icon_type", iconType),
			("camera_name", name),
			("was_added", wasAdded),
			("group_count", AvailableCameraGroups.Count),
			("gopro_status", GoProStatusText ?? ""),
			("live_view_ready", IsLiveViewReady),
			("frames_since_start", Volatile.Read(ref _onPreviewFrameCount)),
		});

		// Clearing the error throttle lets the first error from the newly chosen camera toast at
		// once.
		IsAddCameraModalOpen = false;
		_lastCameraErrorCode = null;
		_suppressedCameraErrorCode = null;
		_suppressedCameraErrorCount = 0;

		// Cancelling the previous token stops an earlier add that is still running, so only the
		// latest selection commits.
		_addCameraCts?.Cancel();
		_addCameraCts?.Dispose();
		_addCameraCts = new CancellationTokenSource();

		// Permission is requested only for webcams. A failed request is ignored and the add still
		// proceeds.
		if (_cameraPermissionService != null && camera.DeviceType?.Value == "Webcam")
		{
			try
			{
				await _cameraPermissionService.RequestCameraPermissionAsync(true, true);
			}
			catch
			{
			}
		}

		try
		{
			await _captureService.AddCameraToEventAsync(camera, _addCameraCts.Token);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception e)
		{
			CameraLogHub.Log($"[CameraVM] AddCamera commit failed for '{name}': {e.GetType().Name}: {e.Message}");
			_telemetry?.Log("camera_add_commit_failed", new (string, object)[]
			{
				("icon_type", iconType),
				("camera_name", name),
				("exception", e.GetType().Name),
				("message", e.Message ?? ""),
			});
		}
	}

	/// <summary>
	/// Removes the camera if its id matches exactly, then rescans the picker; the rescan also runs
	/// when no camera matched or removal failed.
	/// </summary>
	public async void RemoveCamera(string cameraId, string iconType = "", string cameraName = "", bool wasActive = false)
	{
		if (_captureService == null)
		{
			return;
		}
		var camera = _captureService.AllCameraList.FirstOrDefault(x => x.UniqueId == cameraId);
		if (camera != null)
		{
			_telemetry?.Log("camera_removed", new (string, object)[]
			{
				("icon_type", iconType),
				("camera_name", cameraName),
				("was_active", wasActive),
			});
			try
			{
				await _captureService.RemoveCameraFromEventAsync(camera, default);
			}
			catch (Exception e)
			{
				CameraLogHub.Log($"[CameraVM] RemoveCamera failed for '{cameraName}': {e.GetType().Name}: {e.Message}");
			}
		}
		try
		{
			await OpenAddCameraModalAsync();
		}
		catch (Exception e)
		{
			CameraLogHub.Log($"[CameraVM] Camera picker refresh failed: {e.GetType().Name}: {e.Message}");
		}
	}

	public void CloseCameraModal(string source)
	{
		// Logs the picker as closed with camera_selected false.
		_telemetry?.Log("camera_picker_closed", new (string, object)[]
		{
			("source", source),
			("camera_selected", false),
		});
		IsAddCameraModalOpen = false;
	}

	public void SetDefaultCamera(string cameraId)
	{
	}
}
