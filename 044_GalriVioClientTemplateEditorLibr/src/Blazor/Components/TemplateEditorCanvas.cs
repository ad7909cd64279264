/*
 * Holds the private state of a Blazor component that also supports asynchronous disposal: a
 * JavaScript interop reference, flags for menus, panels, pickers and editing modes, a cancellation
 * source for the saved badge, tour progress, and remembered selection and panel values.
 */
using GalriVio.Client.AuthLibrary;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

public partial class TemplateEditorCanvas : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// DotNetObjectReference wraps this instance so JavaScript can invoke its JS-invokable methods,
    /// and it keeps the instance alive until the reference is disposed.
    /// </summary>
    private DotNetObjectReference<TemplateEditorCanvas> _dotNetRef;
    private bool _disposed;
    private bool _jsReady;
    private bool _showAddMenu;
    private bool _forceCustomSize;
    private bool _editingName;
    private string _editingGroupId;
    private string _editingLayerId;
    private bool _showShortcuts;
    private bool _showSafeZone;
    private bool _showPrintInfo;
    private bool _showSavedBadge;
    private bool _savedBadgeFading;
    /// <summary>
    /// Cancelling this source signals every token created from it at once.
    /// </summary>
    private CancellationTokenSource _savedBadgeCts;
    private int _tourStep;
    private string _textEditLayerId;
    private bool _isSmallScreen;
    private string _lastSelectedLayerId;
    private bool _lastPropertiesPanelOpen;
    private bool _lastLayersPanelOpen;
    private ILeadAnswerLabelProvider _leadAnswerLabelProvider;
    private bool _leadAnswerLabelProviderResolved;
    private bool _bgPickerOpen;
    private bool _shapeFillPickerOpen;
    private double _shapeFillPickerTop;
    private double _shapeFillPickerLeft;
    private bool _textBgPickerOpen;
    private bool _colorFillPickerOpen;
    private bool _multiFillPickerOpen;
    private double _multiFillPickerTop;
    private double _multiFillPickerLeft;
    private bool _multiFillUndoPushed;
    /// <summary>
    /// The CSS keyword for a fully transparent color, so a fill set to this value paints nothing
    /// visible.
    /// </summary>
    private const string NoFillColor = "transparent";
    private bool _previewImageModalOpen;
    private TemplateLayer _previewImageTargetLayer;
}
