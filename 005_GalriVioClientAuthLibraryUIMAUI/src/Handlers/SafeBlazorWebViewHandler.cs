#if WINDOWS
using Microsoft.UI.Dispatching;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueueTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Web.WebView2.Core;
using Sentry;
using GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
#endif
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Handlers;

#if ANDROID
public class SafeBlazorWebViewHandler : BlazorWebViewHandler
{
	public static string AndroidBackgroundColor { get; set; } = "#0C0A1D";
}
#endif

#if WINDOWS
/// <summary>
/// BlazorWebView'ın WebView2'si için handler: CoreWebView2 hazır olduğunda pinch/Ctrl zoom'u kapatır,
/// bağlam menüsünü metin komutlarıyla sınırlar, dokunma kesintilerini ve WebView2 süreç çökmelerini
/// raporlar; gerekirse kabuğu yeniden kurar. Ayrılan WebView2 8 saniye sonra kapatılır.
/// </summary>
public class SafeBlazorWebViewHandler : BlazorWebViewHandler
{
	static int _liveCount;	// static=sınıf geneli ama Connect/Disconnect hep UI thread'de.

	int _gpuProbeRunning;	// eşzamanlı ProcessFailed→iki yoklama→iki recreate önlemi
	static int _gpuRecreateAttempted;	// iskelet başına tek GPU iskelet-yeniden-kurma hakkı (sayaç sıfırlanınca taze hak)
	static readonly System.Collections.Generic.List<DispatcherQueueTimer> _pendingCloseTimers = new(); // GC'ye kalkmasın — gecikmeli Close zamanlayıcıları burada tutulur.

	public static string AndroidBackgroundColor { get; set; } = "#0C0A1D";

	/// <summary>DisconnectHandler kaydına toplam Blazor hata sayısını verir.</summary>
	public static Func<int>? DiagnosticErrorCount { get; set; }

	/// <summary>Açıkken her native PointerPressed olayı Trace'e yazılır.</summary>
	public static bool TraceNativeTouch { get; set; }

	static readonly System.Collections.Generic.HashSet<string> EditableMenuItems = new(System.StringComparer.Ordinal)
		{ "cut", "copy", "paste", "selectAll" };
	static readonly System.Collections.Generic.HashSet<string> SelectionMenuItems = new(System.StringComparer.Ordinal)
		{ "copy" };

	/// <summary>WebView2 bağlam menüsünü sınırlar: yazı alanında kes/kopyala/yapıştır/tümünü seç,
	/// seçili metinde yalnız kopyala kalır; başka hedeflerde menü gösterilmez. Varsayılan menü
	/// ayarı kapalı bulunursa yeniden açılır.</summary>
	static void EnableTextOnlyContextMenu(CoreWebView2 core)
	{
		void EnsureMenusEnabled(string from)
		{
			try
			{
				var on = core.Settings.AreDefaultContextMenusEnabled;
				if (!on) core.Settings.AreDefaultContextMenusEnabled = true;
				if (!on) Trace.WriteLine($"[CTXMENU] {from}: menü ayarı kapalı bulundu, açıldı (şimdi={core.Settings.AreDefaultContextMenusEnabled})");
			}
			catch (Exception ex) { Trace.WriteLine($"[CTXMENU] {from}: menü ayarı yazılamadı {ex.GetType().Name} {ex.Message}"); }
		}
		EnsureMenusEnabled("init");
		core.NavigationCompleted += (_, _) => EnsureMenusEnabled("nav");
		core.DOMContentLoaded += (_, _) => EnsureMenusEnabled("dom");
		core.ContextMenuRequested += (_, e) =>
		{
			try
			{
				var t = e.ContextMenuTarget;
				var keep = t.IsEditable ? EditableMenuItems : t.HasSelection ? SelectionMenuItems : null;
				var items = e.MenuItems;
				var dropped = new System.Collections.Generic.List<string>();
				System.String s;
				for (int i = items.Count - 1; i >= 0; i--)
				{
					var it = items[i];
					var sep = it.Kind == CoreWebView2ContextMenuItemKind.Separator;
					if (keep == null || sep || !keep.Contains(it.Name))
					{
						if (!sep) dropped.Add(it.Name);
						items.RemoveAt(i);
					}
				}
				if (items.Count == 0) e.Handled = true; // kalan öğe yok → boş menü gösterilmesin
				s = t.IsEditable ? "yazı alanı" : t.HasSelection ? "seçili metin" : "diğer";
				Trace.WriteLine($"[CTXMENU] hedef={s} kalan=[{System.String.Join(",", System.Linq.Enumerable.Select(items, x => x.Name))}] çıkarılan=[{System.String.Join(",", dropped)}]");
			}
			catch (Exception ex)
			{
				try { e.Handled = true; } catch { /* sessiz */ }
				Trace.WriteLine($"[CTXMENU] hata, menü gösterilmedi: {ex.GetType().Name} {ex.Message}");
			}
		};
		Trace.WriteLine("[CTXMENU] WIN yalnız yazı alanı menüsü açık (kes/kopyala/yapıştır/tümünü seç)");
	}

	/// <summary>BlazorWebView başlatıldıktan sonra varsayılan bağlam menüsü ayarının açık olduğunu
	/// doğrular.</summary>
	static void OnBlazorWebViewInitializedForContextMenu(object? sender,
	                                                     Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
	{
		try
		{
			var core = e.WebView?.CoreWebView2;
			if (core == null) return;
			var on = core.Settings.AreDefaultContextMenusEnabled;
			if (!on) core.Settings.AreDefaultContextMenusEnabled = true;
			Trace.WriteLine($"[CTXMENU] blazor-init: menü ayarı {on} -> {core.Settings.AreDefaultContextMenusEnabled}");
		}
		catch (Exception ex) { Trace.WriteLine($"[CTXMENU] blazor-init: menü ayarı yazılamadı {ex.GetType().Name} {ex.Message}"); }
	}

	protected override void ConnectHandler(Microsoft.UI.Xaml.Controls.WebView2 platformView)
	{
		base.ConnectHandler(platformView);
		try
		{
			if (VirtualView is Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView bwv)
			{
				bwv.BlazorWebViewInitialized -= OnBlazorWebViewInitializedForContextMenu;
				bwv.BlazorWebViewInitialized += OnBlazorWebViewInitializedForContextMenu;
			}
		}
		catch { /* ayar yolu yoksa base davranışı kalır */ }
		var cnt = Interlocked.Increment(ref _liveCount);
		Trace.WriteLine($"[GhostTab] WIN ConnectHandler handler={GetHashCode()} webview2={platformView.GetHashCode()} liveHandlers={cnt}");

		// Native dokunma tanısı: TraceNativeTouch açıkken her PointerPressed loglanır.
		try
		{
			platformView.AddHandler(UIElement.PointerPressedEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler((s2, e2) =>
			{
				try
				{
					if (!TraceNativeTouch) return;
					var pt = e2.GetCurrentPoint(null);
					Trace.WriteLine($"[TOUCHDIAG-NATIVE] PointerPressed dev={e2.Pointer.PointerDeviceType} id={e2.Pointer.PointerId} xy={(int)pt.Position.X},{(int)pt.Position.Y}");
				}
				catch { }
			}), handledEventsToo: true);
		}
		catch { }

		// Dokunma kesintileri: PointerCanceled JS'e __akTouchInterrupted olarak iletilir,
		// PointerCanceled ve PointerCaptureLost telemetriye yazılır.
		try
		{
			platformView.AddHandler(UIElement.PointerCanceledEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler((s2, e2) =>
			{
				try
				{
					if (!IsTouch(e2)) return;
					var core = (s2 as Microsoft.UI.Xaml.Controls.WebView2)?.CoreWebView2;
					if (core == null) return;
					_ = core.ExecuteScriptAsync("window.__akTouchInterrupted && window.__akTouchInterrupted()");
					ServiceHelper.GetService<IAppTelemetry>()?.Log("touch_pointer_cancelled",
						("pointer_id", (int)e2.Pointer.PointerId));
				}
				catch { }
			}), handledEventsToo: true);
			platformView.AddHandler(UIElement.PointerCaptureLostEvent,
				new Microsoft.UI.Xaml.Input.PointerEventHandler((s2, e2) =>
			{
				try
				{
					if (!IsTouch(e2)) return;
					var pid = (int)e2.Pointer.PointerId;
					var contact = e2.Pointer.IsInContact;
					int cx = 0, cy = 0; bool prim = false; float pressure = 0;
					try
					{
						var pt = e2.GetCurrentPoint(s2 as UIElement);
						if (pt != null) { cx = (int)pt.Position.X; cy = (int)pt.Position.Y; prim = pt.Properties.IsPrimary; pressure = pt.Properties.Pressure; }
					}
					catch { }
					ServiceHelper.GetService<IAppTelemetry>()?.Log("touch_capture_lost",
						("pointer_id", pid), ("in_contact", contact), ("is_primary", prim),
						("pressure", pressure), ("pos_x", cx), ("pos_y", cy));
				}
				catch { }
			}), handledEventsToo: true);
		}
		catch { }

		// CoreWebView2 hazır olduğunda zoom, bağlam menüsü ve süreç çökme izleme kurulur.
		try
		{
			platformView.CoreWebView2Initialized += (s, e) =>
			{
				try
				{
					var bp = s.CoreWebView2?.BrowserProcessId;
					Trace.WriteLine($"[GhostTab] WIN CoreWebView2Initialized handler={GetHashCode()} browserPid={bp} liveHandlers={_liveCount}");
					var core = s.CoreWebView2;
					if (core != null)
					{
						try
						{
							core.Settings.IsPinchZoomEnabled = false;
							core.Settings.IsZoomControlEnabled = false;
							Trace.WriteLine($"[NOZOOM] WIN pinch + Ctrl zoom disabled");
						}
						catch (Exception ex) { Trace.WriteLine($"[NOZOOM] WIN failed: {ex.GetType().Name} {ex.Message}"); }

						// Yazı alanı dışında bağlam menüsü gösterilmez — bkz. EnableTextOnlyContextMenu.
						try { EnableTextOnlyContextMenu(core); }
						catch (Exception ex) { Trace.WriteLine($"[CTXMENU] WIN failed: {ex.GetType().Name} {ex.Message}"); }

						// WebView2 süreç çökmeleri ayrı süreçte olduğu için uygulamanın genel hata
						// yakalayıcısı bunları görmez; burada loglanır, Sentry'ye ve telemetriye gönderilir.
						core.ProcessFailed += (cs, ce) =>
						{
							try
							{
								var msg = $"WebView2 ProcessFailed: kind={ce.ProcessFailedKind} reason={ce.Reason} " +
								          $"exitCode={ce.ExitCode} module={ce.FailureSourceModulePath} desc={ce.ProcessDescription}";
								Trace.WriteLine("[WebView2][TOUCHDIAG] " + msg);
								var level = ce.ProcessFailedKind switch
								{
									CoreWebView2ProcessFailedKind.BrowserProcessExited => SentryLevel.Fatal,
									CoreWebView2ProcessFailedKind.GpuProcessExited => SentryLevel.Warning,
									_ => SentryLevel.Error,
								};
								var kind = ce.ProcessFailedKind.ToString();
								var reason = ce.Reason.ToString();
								var runtime = TryGetWebViewRuntimeVersion(core);

								SentrySdk.CaptureMessage(msg, scope =>
								{
									scope.Fingerprint = new[] { "webview2-process-failed", kind, reason };
									scope.SetTag("webview2.kind", kind);
									scope.SetTag("webview2.reason", reason);
									scope.SetTag("webview2.exit_code", ce.ExitCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
									if (runtime != null) scope.SetTag("webview2.runtime", runtime);
									ApplyGpuToScope(scope);
								}, level);
								var gpu = PrimaryGpu();
								ServiceHelper.GetService<IAppTelemetry>()?.Log("webview_process_failed",
									("kind", kind), ("reason", reason), ("exit_code", ce.ExitCode),
									("module", ce.FailureSourceModulePath ?? string.Empty),
									("description", ce.ProcessDescription ?? string.Empty),
									("gpu", gpu?.Name ?? string.Empty),
									("gpu_driver", gpu?.DriverVersion ?? string.Empty),
									("gpu_count", GpuAdapters.Count),
									("webview2_runtime", runtime ?? string.Empty));

								// GPU süreci öldüyse kare üretimi yoklanır; gelmezse kabuk yeniden kurulur.
								if (ce.ProcessFailedKind == CoreWebView2ProcessFailedKind.GpuProcessExited && s != null)
								{
									var dead = s;
									_ = ProbeFramesAfterGpuExitAsync(dead, core);
								}
								// Tarayıcı süreci öldüyse JS istemcisi ayrılır ve kabuk bir kez yeniden kurulur.
								if (ce.ProcessFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited
									&& Interlocked.Exchange(ref _browserRecreateAttempted, 1) == 0)
								{
									ServiceHelper.GetService<IAppTelemetry>()?.DetachJsRuntime();
									var nav = ServiceHelper.GetService<ISecureNavigationService>() as IShellRecreator;
									var ui = ServiceHelper.GetService<IUiDispatcher>();
									if (nav != null && ui != null)
									{
										_ = ui.InvokeAsync(async () =>
										{
											try { await nav.RecreateCurrentShellAsync(); }
											catch { Interlocked.Exchange(ref _browserRecreateAttempted, 0); }
										});
									}
									else Interlocked.Exchange(ref _browserRecreateAttempted, 0);
								}
							}
							catch { }
						};
					}
				}
				catch { }
			};
		}
		catch { }
	}

	static int _browserRecreateAttempted; // BrowserProcessExited → JS istemcisini ayır + RecreateCurrentShellAsync; bir kez dene, başarısızsa sıfırla

	/// <summary>GPU süreci öldükten sonra sayfanın yeniden kare üretip üretmediğini yoklar:
	/// 3 ve 5 saniye bekleyip requestAnimationFrame ile bir kare ister. Kare gelirse dokunmaz;
	/// iki denemede de gelmezse olayı Sentry'ye bildirir ve hakkı varsa kabuğu yeniden kurar.
	/// Pencere görünmüyorsa yoklama atlanır.</summary>
	async Task ProbeFramesAfterGpuExitAsync(Microsoft.UI.Xaml.Controls.WebView2 view, CoreWebView2 core)
	{
		if (Interlocked.Exchange(ref _gpuProbeRunning, 1) != 0) return;
		var tel = ServiceHelper.GetService<IAppTelemetry>();
		var sw = System.Diagnostics.Stopwatch.StartNew();
		try
		{
			int[] waits = { 3000, 5000 };
			for (int attempt = 1; attempt <= waits.Length; attempt++)
			{
				await Task.Delay(waits[attempt - 1]);
				if (view.XamlRoot?.IsHostVisible != true)
				{
					Trace.WriteLine($"[WebView2][GPUPROBE] pencere görünmüyor → yoklama atlandı");
					tel?.Log("webview_gpu_probe", ("outcome", "skipped_hidden"), ("attempt", attempt));
					return;
				}
				await core.ExecuteScriptAsync(
					"window.__akRaf=0;requestAnimationFrame(function(){window.__akRaf=1;});");
				await Task.Delay(1500);
				var raf = await core.ExecuteScriptAsync("window.__akRaf");
				Trace.WriteLine($"[WebView2][GPUPROBE] deneme {attempt}: raf={raf} @{sw.ElapsedMilliseconds}ms");
				if (raf == "1")
				{
					tel?.Log("webview_gpu_probe", ("outcome", "frames_ok"), ("attempt", attempt),
						("elapsed_ms", sw.ElapsedMilliseconds));
					return;
				}
			}

			var allowRecreate = Interlocked.Exchange(ref _gpuRecreateAttempted, 1) == 0;
			Trace.WriteLine($"[WebView2][GPUPROBE] kare yok → {(allowRecreate ? "kabuk yeniden kuruluyor" : "kurtarma hakkı kullanılmış, dokunulmadı")}");
			tel?.Log("webview_gpu_probe", ("outcome", allowRecreate ? "stalled_recreate" : "stalled_no_retry"),
				("elapsed_ms", sw.ElapsedMilliseconds));
			var stall = allowRecreate ? "stalled_recreate" : "stalled_no_retry";
			var runtime = TryGetWebViewRuntimeVersion(core);
			SentrySdk.CaptureMessage("WebView2 frames stalled after GpuProcessExited", scope =>
			{
				scope.Fingerprint = new[] { "webview2-gpu-stalled" };
				scope.SetTag("webview2.probe", stall);
				if (runtime != null) scope.SetTag("webview2.runtime", runtime);
				scope.SetExtra("elapsed_ms", sw.ElapsedMilliseconds);
				ApplyGpuToScope(scope);
			}, SentryLevel.Error);
			if (!allowRecreate) return;
			if (ServiceHelper.GetService<ISecureNavigationService>() is not IShellRecreator nav)
				 { Interlocked.Exchange(ref _gpuRecreateAttempted, 0); return; }
			await nav.RecreateCurrentShellAsync();
		}
		catch (Exception ex)
		{
			Trace.WriteLine($"[WebView2][GPUPROBE] yoklama hatası: {ex.GetType().Name} {ex.Message}");
			tel?.Log("webview_gpu_probe", ("outcome", "probe_error"), ("error", ex.GetType().Name));
		}
		finally { Interlocked.Exchange(ref _gpuProbeRunning, 0); }
	}

	sealed record GpuAdapterInfo(string Name, string Vendor, string DriverVersion, string DriverDate);

	// Ekran kartı bilgisi kayıt defterinden bir kez okunur; çökme raporlarına eklenir.
	static readonly System.Lazy<IReadOnlyList<GpuAdapterInfo>> _gpuAdapters =
		new(ReadGpuAdapters);

	static IReadOnlyList<GpuAdapterInfo> GpuAdapters => _gpuAdapters.Value;

	static IReadOnlyList<GpuAdapterInfo> ReadGpuAdapters()
	{
		var list = new List<GpuAdapterInfo>();
		try
		{
			using var dx = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
			if (dx is null) return list;
			foreach (var sub in dx.GetSubKeyNames())
			{
				if (sub.Length != 4 || !System.Linq.Enumerable.All(sub, char.IsDigit)) continue; // "0000", "0001", ...
				try
				{
					using var k = dx.OpenSubKey(sub);
					if (k?.GetValue("DriverDesc") is not string desc || string.IsNullOrWhiteSpace(desc)) continue;
					list.Add(new GpuAdapterInfo(desc.Trim(),
						(k.GetValue("ProviderName") as string ?? string.Empty).Trim(),
						(k.GetValue("DriverVersion") as string ?? string.Empty).Trim(),
						(k.GetValue("DriverDate") as string ?? string.Empty).Trim()));
				}
				catch { /* okunamayan adaptör atlanır */ }
			}
		}
		catch { /* kayıt defteri okunamazsa boş liste döner */ }
		return list;
	}

	static GpuAdapterInfo? PrimaryGpu() => GpuAdapters.Count > 0 ? GpuAdapters[0] : null;

	static void ApplyGpuToScope(Scope scope)
	{
		try
		{
			var adapters = GpuAdapters;
			if (adapters.Count == 0) return;
			var primary = adapters[0];
			scope.Contexts.Gpu.Name = primary.Name;
			scope.Contexts.Gpu.VendorName = primary.Vendor;
			scope.Contexts.Gpu.Version = primary.DriverVersion;
			var joined = System.String.Join(" ; ", System.Linq.Enumerable.Select(adapters, a => a.Name + " " + a.DriverVersion));
			scope.SetTag("gpu.adapters", joined.Length > 200 ? joined.Substring(0, 200) : joined);
			scope.SetExtra("gpu_adapters", System.Linq.Enumerable.ToArray(
				System.Linq.Enumerable.Select(adapters, a => $"{a.Name} | {a.Vendor} | {a.DriverVersion} | {a.DriverDate}")));
		}
		catch { }
	}

	static string? TryGetWebViewRuntimeVersion(CoreWebView2 core)
	{
		try { return core.Environment?.BrowserVersionString; }
		catch { return null; }
	}

	internal static bool IsTouch(Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
		=> e.Pointer.PointerDeviceType.ToString() == "Touch";

	protected override void DisconnectHandler(Microsoft.UI.Xaml.Controls.WebView2 platformView)
	{
		var cnt = Interlocked.Decrement(ref _liveCount);
		Trace.WriteLine($"[GhostTab] WIN DisconnectHandler handler={GetHashCode()} webview2={platformView?.GetHashCode()} VirtualView={(VirtualView != null ? "present" : "NULL")} liveHandlers={cnt} blazorErrTotal={DiagnosticErrorCount?.Invoke().ToString() ?? "-"}");
		try
		{
			if (VirtualView is Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView bwv)
				bwv.BlazorWebViewInitialized -= OnBlazorWebViewInitializedForContextMenu;
		}
		catch { }
		try
		{
			if (VirtualView != null) base.DisconnectHandler(platformView);
		}
		catch (NullReferenceException) { }
		catch (InvalidOperationException) { }

		// WebView2 8 saniye sonra kapatılır; zamanlayıcı çalışana kadar listede tutulur.
		try
		{
			var pv = platformView;
			var pvHash = pv?.GetHashCode();
			var queue = pv?.DispatcherQueue;
			if (queue != null)
			{
				var timer = queue.CreateTimer();
				timer.Interval = TimeSpan.FromMilliseconds(8000);
				timer.IsRepeating = false;
				timer.Tick += (ts, _) =>
				{
					ts.Stop();
					lock (_pendingCloseTimers) { _pendingCloseTimers.Remove(ts); }
					try { pv!.Close(); } catch { }
					Trace.WriteLine($"[GhostTab] WIN deferred Close RAN webview2={pvHash}");
				};
				lock (_pendingCloseTimers) { _pendingCloseTimers.Add(timer); }
				timer.Start();
			}
		}
		catch { }
	}
}
#endif
