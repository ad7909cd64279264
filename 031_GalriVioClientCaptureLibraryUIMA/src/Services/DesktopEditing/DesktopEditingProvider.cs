/*
 * Provides a single virtual desktop editing device, described by the host's device identity with
 * an unknown camera position. Opening it always builds and starts a new device instance. An
 * internal list keeps one entry per unique id.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.DesktopEditing
{
    public class DesktopEditingProvider : ICameraProvider
    {

        private DeviceWatcher? _watcher;
        public EventHandler<DeviceEventArgs>? DeviceConnectionStatusChanged { get; set; }

        readonly List<ICaptureDevice> devices = new();

        public CameraType Type { get; }=CameraType.DesktopEditing;
        private readonly IDeviceIdentity _deviceId;

        public DesktopEditingProvider(IDeviceIdentity  deviceId)
        {
            _deviceId = deviceId;
        }
        public async Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAsync(CancellationToken ct = default)
        {
            return [new CaptureDeviceInfo(_deviceId.DeviceUniqueIdentifier,_deviceId.DeviceName,"Desktop Editing","GalriVio",CameraPosition.Unknown,CameraType.DesktopEditing)];

        }
        public Task<ICaptureDevice> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default)
        {
            // If this id was opened before, the new instance takes over the earlier instance's
            // rotation and mirror settings and replaces it in the list, so those settings survive
            // a reopen.
            var existsOrNull = devices.Find(x => x.Id.UniqueId == id.UniqueId);
            ICaptureDevice? DeviceToOpen = new DesktopEditingDevice(id);

            if (existsOrNull != null)
            {
                DeviceToOpen.SetRotation(existsOrNull.Rotation);
                DeviceToOpen.SetPreviewMirror(existsOrNull.PreviewMirror);
                devices.Remove(existsOrNull);
            }

            devices.Add(DeviceToOpen);
            // The device is started before it is returned, and the method completes synchronously.
            DeviceToOpen.Start();
            return Task.FromResult((ICaptureDevice)DeviceToOpen);
        }

    }

}
