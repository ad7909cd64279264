// Stands in for MAUI Essentials' Windows platform start-up: hands this machine's implementations to MAUI's internal setters.
// Call it on the UI thread, inside its message loop: that thread becomes MainThread.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

public static class EssentialsPlatform
{
    public static void Install()
    {
        var appInfo = new AppInfoImplementation();
        var fileSystem = new FileSystemImplementation(appInfo.PackageName);
        Set(typeof(AppInfo), "SetCurrent", appInfo);
        Set(typeof(FileSystem), "SetCurrent", fileSystem);
        Set(typeof(Preferences), "SetDefault", new PreferencesImplementation(fileSystem));
        Set(typeof(SecureStorage), "SetDefault", new SecureStorageImplementation(fileSystem));
        Set(typeof(DeviceInfo), "SetCurrent", new DeviceInfoImplementation());
        Set(typeof(DeviceDisplay), "SetCurrent", new DeviceDisplayImplementation());
        Set(typeof(Launcher), "SetDefault", new LauncherImplementation());
        Set(typeof(Browser), "SetDefault", new BrowserImplementation());
        Set(typeof(Clipboard), "SetDefault", new ClipboardImplementation());
        Set(typeof(FilePicker), "SetDefault", new FilePickerImplementation());
        FileBaseImplementation.Install();
        Set(typeof(Share), "SetDefault", new ShareImplementation());
        Set(typeof(Connectivity), "SetCurrent", new ConnectivityImplementation());

        int uiThread = Environment.CurrentManagedThreadId;
        var uiDispatcher = Dispatching.Dispatcher.GetForCurrentThread()!;
        // MainThread here is fixed to the thread that ran Install: IsMainThread compares managed
        // thread ids with it, and work is dispatched through that thread's MAUI dispatcher, so a
        // dispatcher must already be current there.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null,
            [(Func<bool>)(() => Environment.CurrentManagedThreadId == uiThread), (Action<Action>)(action => uiDispatcher.Dispatch(action))]);
    }

    static void Set(Type essential, string setter, object implementation) =>
        essential.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
}
