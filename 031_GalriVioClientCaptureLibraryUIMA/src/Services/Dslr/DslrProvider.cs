/*
 * Provides DSLR bodies to the capture layer on top of CameraDeviceManager. EnumerateAsync runs
 * InitializeService on the main thread: the first call builds the manager, wires its events, loads
 * the interop assemblies and connects, and later calls rescan at most once every three seconds.
 * ReturnCameraList then turns connectedDevices, kept current by the connect and disconnect
 * handlers, into CaptureDeviceInfo entries. OpenAsync reuses or creates a DslrDevice matched by
 * serial number and starts it. Scan reports become telemetry only when the same problem signature
 * appears twice in a row, and each signature is repeated at most once every ten minutes.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.CaptureLibrary.Core.Models;
using BaseCameraDevice;
using CameraDeviceManager;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Log = BaseCameraDevice.Log;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr
{
	public sealed class DslrProvider : ICameraProvider
	{
		/// <summary>
		/// Null until the first InitializeService call creates it; BusyDslrNames returns an empty
		/// list while it is null.
		/// </summary>
		public CameraDeviceManager.CameraDeviceManager DeviceManager { get; set; }
		/// <summary>
		/// A delegate property, not an event; the connect and disconnect handlers invoke it with
		/// true and false.
		/// </summary>
		public EventHandler<DeviceEventArgs> DeviceConnectionStatusChanged { get; set; }
		public CameraType Type => CameraType.DSLR;

		/// <summary>
		/// Geliştirme teşhis izi. Release derlemesinde çağrılar derlenmez.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEVICELOG")]
		static void DiagLog(string msg) => Trace.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {msg}");

		/// <summary>
		/// Kamera kütüphanesinin hata mesajlarını Trace log'una aktarır (yalnız bir kez bağlanır).
		/// </summary>
		static int _logBridgeInstalled;
		/// <summary>
		/// Interlocked.Exchange returns the previous value, so only the first caller across all
		/// instances sees 0 and subscribes; later calls return without adding a second handler that
		/// would repeat every error line.
		/// </summary>
		static void EnsureCameraLibraryLogBridge()
		{
			if (Interlocked.Exchange(ref _logBridgeInstalled, 1) != 0) return;
			Log.LogError += (BaseCameraDevice.Classes.LogEventArgs e) =>
			{
				// The exception's type and message are added only when the library attached one.
				Trace.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [CamLib][ERROR] {e.Message}" +
					(e.Exception != null ? " | " + e.Exception.GetType().Name + ": " + e.Exception.Message : ""));
			};
		}

		/// <summary>
		/// Kamera kütüphanesi INFO/DEBUG mesajları — yalnız geliştirmede.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEVICELOG")]
		static void EnsureCameraLibraryDebugLogBridge()
		{
			Log.LogDebug += (BaseCameraDevice.Classes.LogEventArgs e) => { };
			Log.LogInfo += (BaseCameraDevice.Classes.LogEventArgs e) => { };
		}

		/// <summary>
		/// Cameras reported by the manager, kept unique by DeviceName; read by ReturnCameraList and
		/// OpenAsync.
		/// </summary>
		List<ICameraDevice> connectedDevices = new();
		/// <summary>
		/// MinValue makes the first rescan check pass at once.
		/// </summary>
		DateTime _lastRescanUtc = DateTime.MinValue;
		static readonly TimeSpan RescanThrottle = TimeSpan.FromSeconds(3);

		/// <summary>
		/// DslrDevice objects opened so far; OpenAsync reuses them, so each UniqueId maps to one
		/// device object.
		/// </summary>
		private readonly List<ICaptureDevice> devices = [];

		public async Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAsync(CancellationToken ct = default)
		{
			// On the first call this also blocks the main thread for the 200 ms delay and the
			// connect.
			await MainThread.InvokeOnMainThreadAsync(() =>
			{
				InitializeService();
			});

			return ReturnCameraList();
		}

		public Task<ICaptureDevice> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default)
		{
			// The info's UniqueId is the camera serial set by ReturnCameraList; selectedCamera is
			// null if no connected camera has that serial, and it is passed on as it is.
			var deviceIndex = devices.FindIndex(x => x.Id.UniqueId == id.UniqueId);
			ICameraDevice? selectedCamera = connectedDevices.Where(x => x.SerialNumber == id.UniqueId).FirstOrDefault();
			if (deviceIndex >= 0)
			{
				var device = devices[deviceIndex];
				if (device is DslrDevice dslrDevice)
				{
					// Points a reused device at the ICameraDevice currently in connectedDevices
					// for that serial.
					dslrDevice.SetCameraDevice(selectedCamera);

				}
				// Start runs again on every open, including for an existing device.
				device.Start();
				return Task.FromResult(device);
			}

			var dev = new DslrDevice(id, DeviceManager, selectedCamera);
			devices.Add(dev);
			dev.Start();

			return Task.FromResult<ICaptureDevice>(dev);
		}

		/// <summary>
		/// Ekran için meşgul DSLR'lerin isimleri (bkz. CameraDeviceManager.BusyCanonCameraNames).
		/// </summary>
		public IReadOnlyList<string> BusyDslrNames => DeviceManager?.BusyCanonCameraNames ?? Array.Empty<string>();

		/// <summary>
		/// Meşgul DSLR listesi değiştiğinde tetiklenir.
		/// </summary>
		public event EventHandler? BusyDslrChanged;

		/// <summary>
		/// Cameras with a blank DeviceName are skipped and never reach enumeration.
		/// </summary>
		public List<CaptureDeviceInfo> ReturnCameraList()
		{
			var list = new List<CaptureDeviceInfo>();

			for (int i = 0; i < connectedDevices.Count; i++)
			{
				var camera = connectedDevices[i];

				if (!string.IsNullOrWhiteSpace(camera.DeviceName))
				{
					string rawName = camera.DeviceName ?? string.Empty;
					string maker = camera.Manufacturer ?? string.Empty;

					// Şirket İsmi Çıkarımı
					string companyPrefix = string.Empty;

					// A brand prefix is added only when the raw name has none of the three brand
					// words and Manufacturer contains one of them: raw "X100" with such a
					// manufacturer becomes "<brand> X100".
					if (!rawName.Contains("Canon", StringComparison.OrdinalIgnoreCase) &&
						!rawName.Contains("Nikon", StringComparison.OrdinalIgnoreCase) &&
						!rawName.Contains("Sony", StringComparison.OrdinalIgnoreCase))
					{
						if (maker.Contains("Canon", StringComparison.OrdinalIgnoreCase)) companyPrefix = "Canon";
						else if (maker.Contains("Nikon", StringComparison.OrdinalIgnoreCase)) companyPrefix = "Nikon";
						else if (maker.Contains("Sony", StringComparison.OrdinalIgnoreCase)) companyPrefix = "Sony";
					}

					string displayName = string.IsNullOrEmpty(companyPrefix) ? rawName : $"{companyPrefix} {rawName}";

					string serial = camera.SerialNumber ?? string.Empty;
					// Only the last four serial characters are shown, so "123456789" gives "... -
					// 6789"; a shorter serial is shown whole, and an empty serial adds no suffix.
					string serialSuffix = serial.Length > 4 ? serial.Substring(serial.Length - 4) : serial;
					string fullName = string.IsNullOrEmpty(serial) ? displayName : $"{displayName} - {serialSuffix}";

					// The id is the full serial, which OpenAsync matches; the undecorated raw name
					// is kept apart from the decorated display name.
					list.Add(new CaptureDeviceInfo(
						camera.SerialNumber,
						rawName,
						fullName,
						camera.Manufacturer,
						CameraPosition.External,
						CameraType.DSLR
					));
				}
			}

			return list;
		}

		public void InitializeService()
		{
			// The first call only creates and connects; it does not also rescan.
			if (DeviceManager == null)
			{
				InitCameraDeviceManager();
				return;
			}

			// The timestamp is set before rescanning, so a rescan that throws still blocks the
			// next attempt for three seconds.
			if (DateTime.UtcNow - _lastRescanUtc >= RescanThrottle)
			{
				_lastRescanUtc = DateTime.UtcNow;
				try
				{
					DeviceManager.RescanCameras();
				}
				catch (Exception ex)
				{
					BaseCameraDevice.Log.Error("DSLR rescan failed", ex);
				}
			}
		}

		/// <summary>
		/// Interop assembly'sini yükler. Standart çözümleme başarısız olursa uygulama klasörü
		/// ve Platforms\Windows altı denenir.
		/// </summary>
		static void LoadInteropAssembly(string name)
		{
			try
			{
				Assembly.Load(name);
				Trace.WriteLine($"[DslrProvider] {name} loaded via standard resolution");
				return;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"[DslrProvider] {name} standard resolution failed ({ex.GetType().Name}) — trying explicit paths");
			}

			string baseDir = AppDomain.CurrentDomain.BaseDirectory;

			string[] paths =
			[
				$"{name}.dll",
				Path.Combine("Platforms", "Windows", $"{name}.dll"),
			];

			foreach (var p in paths)
			{
				try
				{
					Assembly.LoadFrom(Path.Combine(baseDir, p));
					Trace.WriteLine($"[DslrProvider] {name} loaded from {p}");
					return;
				}
				catch (Exception ex)
				{
					Trace.WriteLine($"[DslrProvider] {name} load from {p} failed ({ex.GetType().Name})");
				}
			}

			// Reached only when all three attempts failed; InitCameraDeviceManager does not catch
			// this, and because DeviceManager is already assigned at that point, later
			// InitializeService calls only rescan.
			throw new FileNotFoundException($"{name}.dll could not be loaded (tried standard resolution, output root, Platforms\\Windows).");
		}

		private void InitCameraDeviceManager()
		{
			// The bridge is installed before the manager exists, so library errors during
			// construction and connect reach Trace.
			EnsureCameraLibraryLogBridge();

			// Handlers are attached before ConnectToCamera, so cameras found during the connect
			// already fill connectedDevices and raise DeviceConnectionStatusChanged.
			DeviceManager = new CameraDeviceManager.CameraDeviceManager(null);
			DeviceManager.CameraSelected += DeviceManager_CameraSelected;
			DeviceManager.CameraConnected += DeviceManager_CameraConnected;
			DeviceManager.BusyCanonCamerasChanged += () =>
				BusyDslrChanged?.Invoke(this, EventArgs.Empty);

			DeviceManager.ScanReported += OnScanReported;

			DeviceManager.CameraDisconnected += DeviceManager_CameraDisconnected;

			DeviceManager.DetectWebcams = false;
			DeviceManager.UseExperimentalDrivers = true;
			DeviceManager.DisableNativeDrivers = false;

		LoadInteropAssembly("Interop.PortableDeviceApiLib");
		LoadInteropAssembly("Interop.PortableDeviceTypesLib");

		Task.Delay(200).Wait();

			try
			{
				DeviceManager.ConnectToCamera();
			}
			catch (System.Exception)
			{
				throw;
			}

		}

		/// <summary>
		/// Sorunlu bir tarama imzası üst üste iki kez görülürse telemetri gönderilir;
		/// aynı imza en fazla 10 dakikada bir tekrar gönderilir.
		/// </summary>
		static readonly TimeSpan ScanReportRepeat = TimeSpan.FromMinutes(10);
		/// <summary>
		/// Guards the signature fields and the send time together, so compare-and-update runs as
		/// one step.
		/// </summary>
		readonly object _scanReportLock = new object();
		/// <summary>
		/// Problem signature of the previous report, or null when that report had no problem.
		/// </summary>
		string? _lastScanSignature;
		string? _lastLoggedScanSignature;

		/// <summary>
		/// Son gönderilen sorunlu tarama imzası.
		/// </summary>
		string? _lastSentScanSignature;

		/// <summary>
		/// Son gönderim zamanı.
		/// </summary>
		DateTime _lastScanSentUtc = DateTime.MinValue;

		void OnScanReported(CameraScanReport r)
		{
			try
			{
				bool sticky, shouldSend;
				List<WindowsCameraResult> notListed;
				lock (_scanReportLock)
				{
					var localSig = r.Signature;
					if (localSig != _lastLoggedScanSignature)
					{
						_lastLoggedScanSignature = localSig;
					}

					// Trace: a first problem report A is stored but not sent; a second A in a row
					// is sticky and sent if A differs from the last sent signature or ten minutes
					// have passed; a report without a problem resets the value to null, so the
					// next problem needs two reports in a row again.
					var problemSig = r.HasProblem ? localSig : null;
					sticky = problemSig != null && problemSig == _lastScanSignature;
					_lastScanSignature = problemSig;
					shouldSend = sticky &&
						(problemSig != _lastSentScanSignature || DateTime.UtcNow - _lastScanSentUtc >= ScanReportRepeat);
					if (shouldSend)
					{
						_lastSentScanSignature = problemSig;
						_lastScanSentUtc = DateTime.UtcNow;
					}
				}

				if (!shouldSend)
					return;

				// Built outside the lock, since only the send decision needs the shared state.
				notListed = r.WindowsCameras.Where(w => !w.Listed).ToList();

				var telemetry = ServiceHelper.GetService<IAppTelemetry>();
				telemetry?.Log("camera_scan_result",
					("reason", r.Reason),
					("duration_ms", r.DurationMs),
					("camera_model", notListed.FirstOrDefault()?.Name ?? r.CanonBodies.FirstOrDefault()?.Name ?? ""),
					("canon_sdk_count", r.CanonSdkCount),
					("canon_sdk_error", r.CanonSdkError ?? ""),
					("canon_bodies", r.CanonBodiesText),
					("windows_cameras", r.WindowsCamerasText),
					("windows_count", r.WindowsCameras.Count),
					("not_listed_count", notListed.Count),
					("not_listed_usb", string.Join(",", notListed.Select(w => w.Usb))),
					("camera_apps", string.Join(",", r.CameraApps)),
					("wia_result", r.WiaResult ?? ""));
			}
			catch (Exception) { /* kayıt kaybı telefon akışını bozmaz */ }
		}

		/// <summary>
		/// Callback when the camera selection has changed
		/// </summary>
		/// <param name="oldcameraDevice">previously selected camera</param>
		/// <param name="newcameraDevice">now selected camera</param>
		public void DeviceManager_CameraSelected(ICameraDevice oldcameraDevice, ICameraDevice newcameraDevice)
		{
			// Reassigns only on a real change.
			if (newcameraDevice != oldcameraDevice)
			{
				DeviceManager.SelectedCameraDevice = newcameraDevice;
			}
		}

		void DeviceManager_CameraConnected(ICameraDevice cameraDevice)
		{
			// Cameras without a serial or name are ignored and raise no event.
			if (string.IsNullOrEmpty(cameraDevice.SerialNumber))
				return;

			if (string.IsNullOrWhiteSpace(cameraDevice.DeviceName))
				return;

			// Deduplicated by DeviceName, so a second body with the same name is not added, but
			// the event below is still raised for it.
			if (!connectedDevices.Exists(x => x.DeviceName == cameraDevice.DeviceName))
			{
				connectedDevices.Add(cameraDevice);
			}


			DeviceConnectionStatusChanged?.Invoke(this, new DeviceEventArgs(GetDeviceInfo(cameraDevice), true));
		}
		void DeviceManager_CameraDisconnected(ICameraDevice cameraDevice)
		{
			// Matched by DeviceName; StopLiveView errors are ignored so the camera is still
			// removed.
			if (connectedDevices.Exists(x => x.DeviceName == cameraDevice.DeviceName))
			{
				var camera = connectedDevices.Where(x => x.DeviceName == cameraDevice.DeviceName).FirstOrDefault();
				try
				{
					camera.StopLiveView();
				}
				catch { }
				connectedDevices.Remove(camera);
			}

			// Raised even for a camera that was never in the list.
			DeviceConnectionStatusChanged?.Invoke(this, new DeviceEventArgs(GetDeviceInfo(cameraDevice), false));
		}

		/// <summary>
		/// Uses the library's DisplayName, so event infos can name a camera differently from the
		/// names ReturnCameraList builds.
		/// </summary>
		private CaptureDeviceInfo GetDeviceInfo(ICameraDevice camera) =>
			new(camera.SerialNumber, camera.DeviceName, camera.DisplayName, camera.Manufacturer, CameraPosition.External, CameraType.DSLR);
	}
}
