using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// The booth's in-app navigation: the capture flow's session bridge, resolved by the booth as its
/// route notifier and in-app navigator.
/// </summary>
public sealed class AppNavigationManager : CaptureFlowSessionBridge
{
    public AppNavigationManager(
        SessionManagerService sessionManagerService,
        ISecureNavigationService secureNavigationService,
        ICaptureFlowNavigator flow,
        ICaptureFlowPolicy policy)
        : base(sessionManagerService, secureNavigationService, flow, policy)
    {
    }
}
