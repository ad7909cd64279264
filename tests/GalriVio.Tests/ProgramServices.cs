using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Extensions;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SketchVideoLibrary.UI.MAUI.Extensions;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.PhotoBoothPro.WinUI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Essentials.Windows;
using Microsoft.Maui.Hosting;
using Microsoft.UI.Dispatching;
using SkiaSharp;

namespace GalriVio.Tests;

/// <summary>The services as the program joins them (MauiProgram's registrations and AddPhotoBoothServices), built on a
/// UI thread as the start class builds them, stored under a fresh folder, for a signed-in user.</summary>
internal static class ProgramServices
{
    /// <summary>The program's services keep process-wide state (the working directory that holds the booth's data,
    /// the webcam stand-in's folder, ServiceHelper): the tests that build them run one at a time.</summary>
    public const string Collection = "Program services";

    /// <summary>The services built for the running test.</summary>
    private static readonly List<IAsyncDisposable> Built = new();

    /// <summary>The services built last, which the program's crash handlers (process-wide, 045) ask: those of a test
    /// that ended are disposed only once the next services have replaced them there (retired).</summary>
    private static IAsyncDisposable? _last, _retired;

    /// <summary>When a test of the collection ends, the booths it built stop, as the program's services end when its
    /// window closes (the sync loops drained, the services disposed), so that no booth of an earlier test works on
    /// beside a later one.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class StopsBoothsAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(System.Reflection.MethodInfo methodUnderTest)
        {
            CloudSyncServiceBase.DrainAllAsync(TimeSpan.FromSeconds(5)).Wait(TimeSpan.FromSeconds(15));
            IAsyncDisposable[] built;
            lock (Built) { built = Built.ToArray(); Built.Clear(); }
            _retired = built.Contains(_last) ? _last : _retired;
            var dialogs = built.OfType<IServiceProvider>().Select(services => services.GetService<BlazorUserDialogService>()).OfType<BlazorUserDialogService>().ToList();
            DismissDialogs(dialogs);
            Dispose(built.Where(services => services != _retired));
            // A booth's robot or camera may still raise a dialog while its services stop.
            DismissDialogs(dialogs);
        }
    }

    /// <summary>A booth's dialogs close with it, as with the program's window: one left unanswered would hold the
    /// program's one-dialog-at-a-time gate (process-wide) from the later tests' dialogs.</summary>
    private static void DismissDialogs(List<BlazorUserDialogService> dialogs)
    {
        for (int quiet = 0, turns = 0; quiet < 4 && turns < 200; turns++)
        {
            Thread.Sleep(25);
            quiet = dialogs.Count(dialog => dialog.DismissActive(_ => true, "test ended")) > 0 ? 0 : quiet + 1;
        }
    }

    private static void Dispose(IEnumerable<IAsyncDisposable> built)
    {
        foreach (var services in built)
            Task.Run(async () => { try { await services.DisposeAsync(); } catch { } }).Wait(TimeSpan.FromSeconds(10));
    }

    internal sealed class SignedIn(string userId) : IAuthReadOnly
    {
        public bool IsLoggedIn => true;
        public string UserId => userId;
        public TenantContext TenantContext => new(userId, null);
        public event EventHandler<bool>? LoginStatusChanged;
        public event EventHandler<TenantContext>? TenantChanged { add { } remove { } }
        /// <summary>Tells the services that watch the sign-in that the user signed in, as the sign-in tells them.</summary>
        public void SignIn() => LoginStatusChanged?.Invoke(this, true);
    }

    /// <summary>The UI thread: the WinUI stand-in's message loop with this machine's Essentials installed on it, as
    /// the start class (094 WinUI/App.cs) runs it. Its app data (preferences, secure storage) is this run's own.</summary>
    private static readonly Lazy<DispatcherQueue> UiThread = new(() =>
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(NewFolder()).FullName);
        DispatcherProvider.SetCurrent(new WinUIDispatcherProvider());
        var ready = new TaskCompletionSource<DispatcherQueue>();
        new Thread(() => Microsoft.UI.Xaml.Application.Start(_ => new UiHost(ready))) { IsBackground = true, Name = "UI" }.Start();
        return ready.Task.GetAwaiter().GetResult();
    });

    private sealed class UiHost(TaskCompletionSource<DispatcherQueue> ready) : Microsoft.UI.Xaml.Application
    {
        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            EssentialsPlatform.Install();
            ready.SetResult(DispatcherQueue.GetForCurrentThread()!);
        }
    }

    /// <summary>The program's services; with no <paramref name="userId"/>, signed out as the program starts. A library
    /// that no page of the program reaches joins with its own <paramref name="registrations"/>.</summary>
    public static IServiceProvider Build(string folder, string? userId, Action<IServiceCollection>? registrations = null)
    {
        var services = OnUiThread(() => BuildOnUiThread(folder, userId, registrations));
        if (Interlocked.Exchange(ref _retired, null) is { } retired)
            Dispose([retired]);
        return services;
    }

    private static IServiceProvider BuildOnUiThread(string folder, string? userId, Action<IServiceCollection>? registrations)
    {
        // The booth keeps its data at the Windows path the code names, a relative path here: the test's folder holds it.
        Environment.CurrentDirectory = Directory.CreateDirectory(folder).FullName;
        var builder = MauiApp.CreateBuilder();
        builder.Services.AddAdAttribution();
        builder.Services.AddMauiBlazorWebView();
        builder.Services.AddSketchVideoUi();
        registrations?.Invoke(builder.Services);
        // Sign-in is an outside service: a signed-in user stands in, over the program's own registrations.
        if (userId != null)
            builder.ConfigureContainer(new DefaultServiceProviderFactory(),
                services => services.AddSingleton<IAuthReadOnly>(new SignedIn(userId)));
        var app = builder.AddPhotoBoothServices();
        lock (Built) Built.Add(_last = (IAsyncDisposable)app.Services);
        ServiceHelper.Initialize(app.Services);
        app.Services.StartSketchVideo();
        // The program's Application and its first window with its handler, as the start class makes them.
        var mauiContext = new MauiContext(app.Services);
        var window = app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(mauiContext));
        var windowHandler = new WinUIWindowHandler(new Microsoft.UI.Xaml.Window());
        windowHandler.SetMauiContext(mauiContext);
        window.Handler = windowHandler;
        return app.Services;
    }

    /// <summary>Runs the work on the UI thread and waits for its result.</summary>
    public static T OnUiThread<T>(Func<T> work)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        UiThread.Value.TryEnqueue(() =>
        {
            try { done.SetResult(work()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public static string NewFolder() => Path.Combine(Path.GetTempPath(), "galrivio-tests", Guid.NewGuid().ToString("N"));

    /// <summary>A new folder holding one 64x48 picture of the colour (frame.png), as a camera stand-in's folder.</summary>
    public static string PictureFolder(SKColor colour)
    {
        var folder = Directory.CreateDirectory(NewFolder()).FullName;
        using var frame = new SKBitmap(64, 48);
        frame.Erase(colour);
        using var file = File.Create(Path.Combine(folder, "frame.png"));
        frame.Encode(file, SKEncodedImageFormat.Png, 100);
        return folder;
    }

    /// <summary>A bUnit context for the program's web components, the program's services as its fallback.</summary>
    public static BunitContext Web(IServiceProvider sp)
    {
        var web = new BunitContext();
        web.JSInterop.Mode = JSRuntimeMode.Loose;
        web.Services.AddFallbackServiceProvider(sp);
        return web;
    }
}
