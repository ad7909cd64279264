namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;

using System.Collections.Generic;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;

/// <summary>
/// Runtime value object consumed by the runtime renderer component.
/// </summary>
public sealed record TemplateRuntimeCanvas
(
    IReadOnlyList<TemplateLayer> Layers,
    int CanvasWidth,
    int CanvasHeight,
    TemplateType TemplateType,
    string BackgroundCss
);
