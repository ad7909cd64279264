/*
 * MAUI client capture service: it only states which camera types it supports and hands every
 * injected dependency straight to CaptureServiceBase, so any other capture behaviour comes from
 * the base class rather than from this file.
 */
using System.Collections.Generic;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services;

public class CaptureService : CaptureServiceBase
{
    /// <summary>
    /// Static, so every instance shares these same four camera types, in the order the list literal
    /// gives them.
    /// </summary>
    private static readonly IReadOnlyList<CameraType> _supportedCameraTypes = new List<CameraType>
    {
        CameraType.DesktopEditing,
        CameraType.Webcam,
        CameraType.DSLR,
        CameraType.GoPro
    };

    /// <summary>
    /// Returns the shared static list instead of building a new one on each read.
    /// </summary>
    protected override IReadOnlyList<CameraType> SupportedCameraTypeList => _supportedCameraTypes;

    /// <summary>
    /// Passes each dependency through unchanged and in the same order to the base constructor.
    /// </summary>
    public CaptureService(
        ICameraProviderFactory factory,
        CaptureDeviceRepository captureDeviceRepository,
        CaptureResultRepository captureResultRepository,
        FileTypeMauiMapper fileTypeMapper,
        ISettingsService settingsService,
        EventManagementService eventManagement,
        ICameraPermissionService cameraPermissionService,
        IAuthReadOnly auth,
        IFunnelEventReporter funnelEvents)
        : base(
            factory,
            captureDeviceRepository,
            captureResultRepository,
            fileTypeMapper,
            settingsService,
            eventManagement,
            cameraPermissionService,
            auth,
            funnelEvents)
    { }
}
