using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Styles;

/// <summary>@deprecated — <see cref="EventGalleryStyles"/> kullanın. Geçiş döneminde
/// SharingLibrary'deki içeriğe forward eder.</summary>
[Obsolete("EventGalleryStyles kullanin (GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Styles).")]
public class GalleryStyles : EventGalleryStyles { }
