/*
 * Renders one file-valued setting as a row with an optional toggle, a title and status text, a
 * progress bar, and buttons to preview, upload and reset, plus a hidden audio element and a
 * full-screen preview overlay. State comes from one of two sources: with UseSettingsStore it is
 * loaded from ISettingsService, reloaded when the own key or the fallback key changes, and written
 * back on edits; without it, the InitialLocalId and InitialToggled parameters are applied and
 * edits are reported only through OnValueChanged. An upload picks a file, checks its size, imports
 * it on a background thread through the processor for its FileType, and then selects the resulting
 * entity. Once selected, the entity's sync-status events drive the progress bar, errors and a
 * final save. _resolvedFileTypes must be filled before any load, because every type choice falls
 * back to its first entry.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Disposal detaches the settings-store handler and the handler on the selected file's sync events,
/// and pauses audio that is still playing.
/// </summary>
public class FilePickerSettingComponent : ComponentBase, IAsyncDisposable
{
    [Inject]
    private IAppTelemetry Telemetry { get; set; }
    [Inject]
    private SettingsL10n L10n { get; set; }
    [Inject]
    private IJSRuntime JS { get; set; }
    /// <summary>
    /// Turns a local video path into a URL the preview video element can load; the name registered
    /// for a setting is keyed by SettingKey.
    /// </summary>
    [Inject]
    private BlazorMediaHelperService MediaServer { get; set; }
    /// <summary>
    /// Looks up the processor service for a FileType and formats byte counts for display.
    /// </summary>
    [Inject]
    private FileTypeMauiMapper FileTypeMapper { get; set; }
    [Inject]
    private FilePickerService FilePickerService { get; set; }
    [Inject]
    private ISettingsService SettingsService { get; set; }

    /// <summary>
    /// Identifies the setting in the store and forms part of the DOM id of the hidden audio
    /// element. When it is empty, loading and saving return without doing anything.
    /// </summary>
    [Parameter, EditorRequired]
    public string SettingKey { get; set; } = "";
    [Parameter]
    public string Title { get; set; } = "Upload File";
    [Parameter]
    public string Description { get; set; } = "Upload a file";

    /// <summary>
    /// Comma-separated FileType names that ResolveFileTypes parses case-insensitively; for example
    /// "video, AUDIO" allows Video and Audio.
    /// </summary>
    [Parameter]
    public string AllowedFileTypes { get; set; } = "Image";
    /// <summary>
    /// The default is 50 * 1024 * 1024 = 52,428,800 bytes. It is compared with the picked file's
    /// stream length, and it is appended to the format hint only when it is above zero.
    /// </summary>
    [Parameter]
    public long MaxFileSizeBytes { get; set; } = 50 * 1024 * 1024;

    [Parameter]
    public bool ShowToggle { get; set; } = true;
    [Parameter]
    public bool FullWidth { get; set; } = false;
    [Parameter]
    public bool ShowRestoreButton { get; set; } = true;
    /// <summary>
    /// When the setting is on and nothing is selected, this path supplies the shown name and the
    /// image opened by the preview button.
    /// </summary>
    [Parameter]
    public string DefaultImageSrc { get; set; } = "";
    [Parameter]
    public bool DefaultOn { get; set; } = false;
    /// <summary>
    /// A second setting that is read only when SettingKey has no stored entry; its off state or its
    /// file is then inherited.
    /// </summary>
    [Parameter]
    public string FallbackSettingKey { get; set; } = "";
    /// <summary>
    /// In parameter mode this is the file to show; in store mode it seeds the selection when no
    /// entry exists. Values of zero or below mean no file.
    /// </summary>
    [Parameter]
    public int InitialLocalId { get; set; } = -1;
    [Parameter]
    public FileType InitialFileType { get; set; } = FileType.Image;

    [Parameter]
    public bool UseSettingsStore { get; set; } = true;

    /// <summary>
    /// Applied only when ShowToggle is true; with the toggle hidden the setting is forced on.
    /// </summary>
    [Parameter]
    public bool InitialToggled { get; set; } = true;
    /// <summary>
    /// Raised after every save with the entry just built, whether or not the settings store is
    /// used.
    /// </summary>
    [Parameter]
    public EventCallback<FileSettingEntry> OnValueChanged { get; set; }

    /// <summary>
    /// Set only after the first load completes and cleared while an external reload runs. While it
    /// is false, SaveToServiceAsync and OnParametersSet do nothing, so a load cannot trigger a
    /// save.
    /// </summary>
    private bool _isLoaded = false;
    /// <summary>
    /// Holds the last InitialLocalId that was applied, or the LocalId that was last saved.
    /// int.MinValue cannot equal a real id before ApplyExternalState runs.
    /// </summary>
    private int _appliedInitialLocalId = int.MinValue;
    private bool _appliedInitialToggled = false;
    /// <summary>
    /// True while the shown file or off state comes from FallbackSettingKey rather than from this
    /// setting's own entry. It affects how toggling clears the selection and whether a finished
    /// sync saves.
    /// </summary>
    private bool _isInheriting = false;
    private bool _isToggled = true;
    private FileType _selectedFileType = FileType.Image;
    private List<FileType> _resolvedFileTypes = new();
    private string _selectedFilePath = "";
    /// <summary>
    /// Stays null while an import runs even though _selectedFilePath is already set; IsProcessing
    /// describes that gap.
    /// </summary>
    private FileLocalEntity? _selectedFile = null;
    private long _fileSize = 0;
    private bool _isWorking = false;
    private bool _isErrorState = false;
    private string _errorMessage = "";
    /// <summary>
    /// Holds a fraction of completion, and ProgressPercentage scales it to 0–100; for example 0.42
    /// becomes a 42% bar width.
    /// </summary>
    private double _progress = 0;
    private bool _showTypeChooser = false;
    /// <summary>
    /// Holds one of three things: a media-server URL for a video, a base64 data URI for an image,
    /// or DefaultImageSrc.
    /// </summary>
    private string _previewSrc = "";
    private bool _showPreview = false;
    /// <summary>
    /// A data URI that is built on the first play and cleared when playback ends, so the next play
    /// rebuilds it from the file bytes.
    /// </summary>
    private string _audioSrc = "";
    private bool _isAudioPlaying = false;

    /// <summary>
    /// Tests the path, not the entity, so it is already true during the import gap before
    /// _selectedFile is set.
    /// </summary>
    private bool HasFileSelected => !string.IsNullOrEmpty(_selectedFilePath);
    private bool IsErrorState => _isErrorState;
    /// <summary>
    /// Requires every one of these: the setting is on, nothing is selected, a default image path is
    /// given, and there is no error and no work in progress.
    /// </summary>
    private bool ShowingDefault => _isToggled && _selectedFile == null && string.IsNullOrEmpty(_selectedFilePath)
                                   && !string.IsNullOrEmpty(DefaultImageSrc) && !_isErrorState && !_isWorking;
    private string DefaultDisplayName => System.IO.Path.GetFileName(DefaultImageSrc);

    /// <summary>
    /// Each sync flag below requires a selected entity and no error. IsSyncComplete reads only
    /// IsCloudObjectExist, whatever CurrentSyncStatus says.
    /// </summary>
    private bool IsSyncing => _selectedFile != null && !_isErrorState && _selectedFile.CurrentSyncStatus == SyncStatus.Syncing;
    private bool IsSyncComplete => _selectedFile != null && !_isErrorState && _selectedFile.IsCloudObjectExist;
    private bool IsSyncWaiting => _selectedFile != null && !_isErrorState && _selectedFile.CurrentSyncStatus == SyncStatus.LocalOnly && !_selectedFile.IsCloudObjectExist;
    private bool IsProcessing => _selectedFile == null && HasFileSelected && !_isErrorState;

    /// <summary>
    /// Combines the local phase (picking and importing) with the cloud phase (syncing) so the
    /// progress bar stays active across both.
    /// </summary>
    private bool IsUploading => _isWorking || IsSyncing;
    /// <summary>
    /// The cast truncates, so 0.999 shows as 99%.
    /// </summary>
    private int ProgressPercentage => (int)(_progress * 100);
    private string FileExtension => !string.IsNullOrEmpty(_selectedFilePath) ? Path.GetExtension(_selectedFilePath).TrimStart('.').ToUpperInvariant() : "";
    private string DisplayFileName
    {
        get
        {
            if (string.IsNullOrEmpty(_selectedFilePath)) return "";
            var name = Path.GetFileName(_selectedFilePath);
            // Names longer than 30 characters keep their first 15 and last 10 characters around
            // "..."; a 40-character name is shown as 28 characters.
            if (name.Length > 30) return name.Substring(0, 15) + "..." + name.Substring(name.Length - 10);
            return name;
        }
    }
    private string FileSizeText => FileTypeMapper.GetFileSizeString(_fileSize);
    private string SupportedFormatText
    {
        get
        {
            // Gathers each allowed type's formats from its processor, or uses the type name when
            // no processor is available. Entries are stripped of dots, upper-cased and
            // de-duplicated, so ".jpg" and "JPG" count once.
            var allFormats = _resolvedFileTypes
                .SelectMany(ft => GetFileProcessor(ft)?.GetSupportedFormatList() ?? new List<string> { ft.ToString() })
                .Select(f => f.TrimStart('.').ToUpperInvariant())
                .Distinct()
                .ToList();

            // Up to six formats are listed in full; with seven or more, the first five are shown
            // followed by an ellipsis. For example, eight formats show five.
            string formatText = allFormats.Count <= 6 ? string.Join(", ", allFormats) : string.Join(", ", allFormats.Take(5)) + "…";
            if (MaxFileSizeBytes > 0) formatText += $" (max. {FileTypeMapper.GetFileSizeString(MaxFileSizeBytes)})";
            return formatText;
        }
    }

    /// <summary>
    /// Builds the markup by hand. Every sequence number is fixed to a position in this code so the
    /// diff can match elements across renders; the popover loop reuses numbers 69–75 for each
    /// option.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "video-steps-list " + (FullWidth ? "video-steps-full" : ""));

        builder.OpenElement(2, "div");
        // When the setting is off, the row is styled as disabled, but its buttons stay clickable.
        builder.AddAttribute(3, "class", "vs-row " + (!_isToggled ? "vs-disabled" : ""));
        if (ShowToggle)
        {
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "toggle-switch small");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "checkbox");
            builder.AddAttribute(8, "checked", _isToggled);
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnToggleChanged));
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n                <span class=\"toggle-slider\"></span>");
            builder.CloseElement();
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "vs-info");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "vs-name");
        builder.AddContent(15, Title);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n            ");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "vs-desc");
        // The status text is chosen in this order: error message, selected file name and size,
        // default image name, plain description.
        if (IsErrorState)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "style", "color: var(--error-500);");
            builder.AddContent(21, _errorMessage);
            builder.CloseElement();
        }
        else if (HasFileSelected)
        {
            builder.OpenElement(22, "span");
            builder.AddContent(23, DisplayFileName);
            builder.AddMarkupContent(24, " · ");
            builder.AddContent(25, FileSizeText);
            builder.CloseElement();
        }
        else if (ShowingDefault)
        {
            builder.OpenElement(26, "span");
            builder.AddContent(27, DefaultDisplayName);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(28, Description);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(29, "\r\n        ");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "vs-progress-wrap " + (IsUploading ? "active" : ""));
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "vs-progress-bar");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "vs-progress-fill");
        // The fill width follows ProgressPercentage and is visible only while the wrapper carries
        // the active class.
        builder.AddAttribute(36, "style", $"width: {ProgressPercentage}%;");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(37, "\r\n        ");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "vs-actions");

        builder.OpenElement(40, "button");
        // The button title and icon depend on the selected type: audio shows Play or Pause, and
        // video and other types show Preview.
        builder.AddAttribute(41, "class", "vs-play vs-action-btn " + (_isAudioPlaying ? "vs-playing" : ""));
        builder.AddAttribute(42, "title", _isAudioPlaying ? "Pause" : _selectedFileType == FileType.Audio ? "Play" : "Preview");
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPreviewClicked));
        // Stops the click from reaching enclosing elements.
        builder.AddEventStopPropagationAttribute(44, "onclick", true);
        if (_selectedFileType == FileType.Audio && _isAudioPlaying)
        {
            builder.AddMarkupContent(45, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><rect x=\"6\" y=\"4\" width=\"4\" height=\"16\"></rect><rect x=\"14\" y=\"4\" width=\"4\" height=\"16\"></rect></svg>\r\n                    ");
            builder.AddMarkupContent(46, "<span class=\"vs-tooltip\">Pause</span>");
        }
        else if (_selectedFileType == FileType.Audio)
        {
            builder.AddMarkupContent(47, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><polygon points=\"5 3 19 12 5 21 5 3\"></polygon></svg>\r\n                    ");
            builder.AddMarkupContent(48, "<span class=\"vs-tooltip\">Play</span>");
        }
        else if (_selectedFileType == FileType.Video)
        {
            builder.AddMarkupContent(49, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><polygon points=\"5 3 19 12 5 21 5 3\"></polygon></svg>\r\n                    ");
            builder.AddMarkupContent(50, "<span class=\"vs-tooltip\">Preview</span>");
        }
        else
        {
            builder.AddMarkupContent(51, "<svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><circle cx=\"11\" cy=\"11\" r=\"8\"></circle><line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg>\r\n                    ");
            builder.AddMarkupContent(52, "<span class=\"vs-tooltip\">Preview</span>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(53, "\r\n            ");
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "style", "position: relative;");
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "class", "vs-action-btn");
        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUploadClicked));
        builder.AddEventStopPropagationAttribute(59, "onclick", true);
        builder.AddMarkupContent(60, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M21 15v4a2 2 0 01-2 2H5a2 2 0 01-2-2v-4\"></path><polyline points=\"17 8 12 3 7 8\"></polyline><line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line></svg>\r\n                    ");
        builder.AddMarkupContent(61, "<span class=\"vs-tooltip\">Upload</span>");
        builder.CloseElement();
        // A backdrop that closes the popover on click sits behind a list with one button per
        // resolved type.
        if (_showTypeChooser)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "vs-type-backdrop");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showTypeChooser = false; }));
            builder.AddEventStopPropagationAttribute(65, "onclick", true);
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n                    ");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "vs-type-popover");
            foreach (var ft in _resolvedFileTypes)
            {
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "vs-type-option");
                // The lambda captures the loop variable, and C# gives each foreach iteration a
                // fresh variable, so each option passes its own type.
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTypeChosen(ft)));
                builder.AddEventStopPropagationAttribute(72, "onclick", true);
                builder.AddContent(73, (MarkupString)GetSmallTypeIconSvg(ft));
                builder.AddMarkupContent(74, "\r\n                                ");
                builder.AddContent(75, GetTypeLabel(ft));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        if (ShowRestoreButton)
        {
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "class", "vs-action-btn vs-restore");
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRestoreClicked));
            builder.AddMarkupContent(79, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><path d=\"M1 4v6h6\"></path><path d=\"M3.51 15a9 9 0 102.13-9.36L1 10\"></path></svg>\r\n                    ");
            builder.AddMarkupContent(80, "<span class=\"vs-tooltip\">Reset</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(81, "\r\n    ");
        // The id joins "fp-audio-" with SettingKey, and the JS interop calls find this element by
        // that id. Playback is driven entirely through script because the element is hidden.
        builder.OpenElement(82, "audio");
        builder.AddAttribute(83, "id", "fp-audio-" + SettingKey);
        builder.AddAttribute(84, "src", _audioSrc);
        builder.AddAttribute(85, "onended", EventCallback.Factory.Create<EventArgs>(this, OnAudioEnded));
        builder.AddAttribute(86, "style", "display:none;");
        builder.CloseElement();
        builder.CloseElement();

        // A click on the dark overlay closes the preview, and the inner container stops
        // propagation so clicks on the media do not. Only images and videos are rendered here.
        if (_showPreview && !string.IsNullOrEmpty(_previewSrc))
        {
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "preview-fs-overlay active");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreview));
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "preview-fs-close");
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreview));
            builder.AddEventStopPropagationAttribute(93, "onclick", true);
            builder.AddMarkupContent(94, "<svg width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line><line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n        ");
            builder.OpenElement(96, "div");
            builder.AddEventStopPropagationAttribute(97, "onclick", true);
            builder.AddAttribute(98, "style", "display: flex; align-items: center; justify-content: center;");
            if (_selectedFileType == FileType.Image)
            {
                builder.OpenElement(99, "img");
                builder.AddAttribute(100, "src", _previewSrc);
                builder.AddAttribute(101, "style", "max-width: 90vw; max-height: 85vh; border-radius: 8px; object-fit: contain;");
                builder.CloseElement();
            }
            else if (_selectedFileType == FileType.Video)
            {
                builder.OpenElement(102, "video");
                builder.AddAttribute(103, "src", _previewSrc);
                builder.AddAttribute(104, "controls");
                builder.AddAttribute(105, "autoplay");
                builder.AddAttribute(106, "muted");
                builder.AddAttribute(107, "playsinline");
                builder.AddAttribute(108, "style", "max-width: 90vw; max-height: 85vh; border-radius: 8px;");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// File types are resolved before loading because the load chooses types from
    /// _resolvedFileTypes. The store handler is attached before the first load so no change is
    /// missed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ResolveFileTypes();
        if (UseSettingsStore)
        {
            SettingsService.AnyValueChanged += OnExternalSettingChanged;
            await LoadFromServiceAsync();
        }
        else
        {
            ApplyExternalState();
        }
        _isLoaded = true;
    }

    /// <summary>
    /// Types are re-parsed each time because AllowedFileTypes may change. Only parameter mode
    /// reacts, and only after the first load and outside an import, so an import in progress is not
    /// overwritten.
    /// </summary>
    protected override void OnParametersSet()
    {
        ResolveFileTypes();
        if (UseSettingsStore) return;
        if (!_isLoaded) return;
        if (_isWorking) return;

        bool idUnchanged = InitialLocalId == _appliedInitialLocalId;

        // A new positive id is applied only when nothing is selected. For example, if the parent
        // echoes back the id 7 that a save reported, _appliedInitialLocalId is already 7 and
        // nothing reloads.
        if (_selectedFile == null && InitialLocalId > 0 && !idUnchanged)
        {
            ApplyExternalState();
            StateHasChanged();
            return;
        }

        // With the id unchanged, only a change in the toggle is copied. A different id while a
        // file is selected matches neither branch and is ignored.
        if (idUnchanged && InitialToggled != _appliedInitialToggled)
        {
            _appliedInitialToggled = InitialToggled;
            _isToggled = ShowToggle ? InitialToggled : true;
            StateHasChanged();
        }
    }

    protected override Task OnAfterRenderAsync(bool firstRender) => Task.CompletedTask;

    /// <summary>
    /// Any exception from the pause call is swallowed so disposal still finishes and the flag is
    /// cleared.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (UseSettingsStore) SettingsService.AnyValueChanged -= OnExternalSettingChanged;
        UnsubscribeFromFile();
        if (_isAudioPlaying)
        {
            try { await JS.InvokeVoidAsync("eval", $"document.getElementById('fp-audio-{SettingKey}')?.pause()"); } catch { }
            _isAudioPlaying = false;
        }
    }

    /// <summary>
    /// Records the applied parameters so OnParametersSet can detect later changes. The type falls
    /// back to the first allowed type when InitialFileType is not allowed.
    /// </summary>
    private void ApplyExternalState()
    {
        _appliedInitialLocalId = InitialLocalId;
        _appliedInitialToggled = InitialToggled;
        _isToggled = ShowToggle ? InitialToggled : true;
        _selectedFileType = _resolvedFileTypes.Contains(InitialFileType) ? InitialFileType : _resolvedFileTypes.FirstOrDefault();

        // When the id is zero or below, or no file is found for it, the code below clears the
        // selection and detaches from the previous entity.
        if (InitialLocalId > 0)
        {
            var file = GetFileProcessor(_selectedFileType)?.GetFile(InitialLocalId);
            if (file != null)
            {
                SetSelectedFile(file);
                _fileSize = file.FileBytesSize;
                return;
            }
        }
        UnsubscribeFromFile();
        _selectedFile = null;
        _selectedFilePath = "";
        _fileSize = 0;
    }

    /// <summary>
    /// Resolves the shown state in this order. Without a key it does nothing, and with no event
    /// selected it sets only the default toggle state. Next it uses the own entry; when that is
    /// missing it tries the fallback entry's off state, then the fallback entry's file, then
    /// InitialLocalId. Failing all of those, it clears the selection.
    /// </summary>
    private async Task LoadFromServiceAsync()
    {
        try
        {
            if (string.IsNullOrEmpty(SettingKey)) return;
            // In this case the selection fields keep their current values; only the toggle gets
            // its default.
            if (!SettingsService.IsEventSelected())
            {
                _isToggled = DefaultOn || !ShowToggle;
                return;
            }
            var entry = SettingsService.GetValue<FileSettingEntry>(SettingKey);

            if (entry == null)
            {
                if (!string.IsNullOrEmpty(FallbackSettingKey))
                {
                    var otherEntry = SettingsService.GetValue<FileSettingEntry>(FallbackSettingKey);
                    // The fallback setting is off, so this setting is shown as off and empty and
                    // is marked as inheriting.
                    if (otherEntry != null && !otherEntry.IsToggled)
                    {
                        _isInheriting = true;
                        _isToggled = false;
                        UnsubscribeFromFile();
                        _selectedFile = null;
                        _selectedFilePath = "";
                        _fileSize = 0;
                        return;
                    }
                    // The fallback file is found through the processor for the fallback entry's
                    // type. The shown type is then narrowed to the types this component allows.
                    if (otherEntry != null && otherEntry.IsToggled && otherEntry.LocalId >= 0)
                    {
                        var otherProcessor = GetFileProcessor(otherEntry.Type);
                        var otherFile = otherProcessor?.GetFile(otherEntry.LocalId);
                        if (otherFile != null)
                        {
                            _isInheriting = true;
                            _isToggled = true;
                            _selectedFileType = _resolvedFileTypes.Contains(otherEntry.Type) ? otherEntry.Type : _resolvedFileTypes.FirstOrDefault();
                            SetSelectedFile(otherFile);
                            _fileSize = otherFile.FileBytesSize;
                            return;
                        }
                    }
                }
                _isInheriting = false;
                UnsubscribeFromFile();
                _selectedFile = null;
                _selectedFilePath = "";
                _fileSize = 0;
                _isToggled = DefaultOn || !ShowToggle;
                // Seeding from InitialLocalId also forces the setting on when the file is found.
                if (InitialLocalId > 0)
                {
                    _selectedFileType = _resolvedFileTypes.Contains(InitialFileType) ? InitialFileType : _resolvedFileTypes.FirstOrDefault();
                    var file = GetFileProcessor(_selectedFileType)?.GetFile(InitialLocalId);
                    if (file != null)
                    {
                        SetSelectedFile(file);
                        _fileSize = file.FileBytesSize;
                        _isToggled = true;
                    }
                }
                return;
            }

            _isInheriting = false;
            _isToggled = entry.IsToggled;
            _selectedFileType = _resolvedFileTypes.Contains(entry.Type) ? entry.Type : _resolvedFileTypes.FirstOrDefault();

            // A negative LocalId is what a save writes when no file is selected, so it restores an
            // empty selection and also clears any error.
            if (entry.LocalId < 0) { UnsubscribeFromFile(); _isErrorState = false; _errorMessage = ""; _selectedFile = null; _selectedFilePath = ""; _fileSize = 0; return; }

            var processor = GetFileProcessor(entry.Type);
            // Without a processor, or when the processor finds no file, the previous selection and
            // path are kept.
            if (processor == null) return;

            var file2 = processor.GetFile(entry.LocalId);
            if (file2 != null) { SetSelectedFile(file2); _fileSize = file2.FileBytesSize; }
        }
        catch (Exception)
        {
            // Any failure leaves nothing selected. The setting ends up off when a toggle is shown
            // and on when it is hidden.
            _isToggled = !ShowToggle;
            _selectedFilePath = "";
            _selectedFile = null;
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Writes LocalId -1 and an empty CloudId when nothing is selected. In parameter mode the
    /// values are recorded as applied so that, when the parent passes them back, OnParametersSet
    /// does not treat them as a change.
    /// </summary>
    private async Task SaveToServiceAsync()
    {
        if (!_isLoaded || string.IsNullOrEmpty(SettingKey)) return;

        var entry = new FileSettingEntry
        {
            Key = SettingKey,
            IsToggled = _isToggled,
            Type = _selectedFileType,
            LocalId = _selectedFile?.LocalId ?? -1,
            CloudId = _selectedFile?.CloudId ?? ""
        };

        if (UseSettingsStore)
        {
            await SettingsService.SaveSettingAsync(SettingKey, entry);
        }
        else
        {
            _appliedInitialLocalId = entry.LocalId;
            _appliedInitialToggled = entry.IsToggled;
        }

        if (OnValueChanged.HasDelegate) await OnValueChanged.InvokeAsync(entry);
    }

    /// <summary>
    /// Clicks are ignored while work is in progress. A single allowed type opens a typed picker;
    /// several types open one picker for all of them and detect the type from the extension.
    /// </summary>
    private async Task OnUploadClicked()
    {
        if (_isWorking) return;
        if (_resolvedFileTypes.Count == 1)
        {
            await PickAndImportAsync(_resolvedFileTypes[0]);
            return;
        }
        await PickCombinedDesktopAsync();
    }

    private async Task OnTypeChosen(FileType chosenType)
    {
        _showTypeChooser = false;
        await PickAndImportAsync(chosenType);
    }

    /// <summary>
    /// Detection first asks each allowed type's processor, in the order of _resolvedFileTypes; the
    /// first one that accepts the extension wins.
    /// </summary>
    private async Task PickCombinedDesktopAsync()
    {
        _isErrorState = false;
        _isWorking = true;
        StateHasChanged();

        try
        {
            var response = await FilePickerService.PickAsync(_resolvedFileTypes, false);
            // A cancelled pick or an empty result clears the busy state without setting an error.
            if (!response.Success) { _isWorking = false; StateHasChanged(); return; }

            var fileResult = response.FileResults?.FirstOrDefault();
            if (fileResult == null) { _isWorking = false; StateHasChanged(); return; }

            var ext = Path.GetExtension(fileResult.FullPath)?.TrimStart('.') ?? "";
            FileType detectedType = FileType.Unknown;
            foreach (var ft in _resolvedFileTypes)
            {
                var proc = GetFileProcessor(ft);
                if (proc != null && proc.IsSupportedFormat(ext)) { detectedType = ft; break; }
            }

            // If no processor accepts the extension, built-in lists are checked: Video first, then
            // Image, then Audio, each only if that type is allowed. For example, with
            // "Image,Video" allowed, "MOV" becomes "mov" and matches Video.
            if (detectedType == FileType.Unknown)
            {
                var extLower = ext.ToLowerInvariant();
                string[] photoExts = ["jpg", "jpeg", "png", "gif", "bmp", "webp", "tiff", "tif", "heic", "heif"];
                string[] videoExts = ["mp4", "mov", "avi", "mkv", "wmv", "flv", "webm", "m4v", "3gp"];
                string[] audioExts = ["mp3", "wav", "aac", "ogg", "flac", "m4a", "wma"];

                if (_resolvedFileTypes.Contains(FileType.Video) && videoExts.Contains(extLower))
                    detectedType = FileType.Video;
                else if (_resolvedFileTypes.Contains(FileType.Image) && photoExts.Contains(extLower))
                    detectedType = FileType.Image;
                else if (_resolvedFileTypes.Contains(FileType.Audio) && audioExts.Contains(extLower))
                    detectedType = FileType.Audio;
            }

            if (detectedType == FileType.Unknown)
            {
                // The message lists the allowed enum names, for example "Image, Video".
                SetError($"Unsupported format '{ext}'. Allowed: {string.Join(", ", _resolvedFileTypes)}");
                return;
            }

            // The detected type is stored before importing because ImportFileResultAsync captures
            // _selectedFileType as the processor type.
            _selectedFileType = detectedType;
            await ImportFileResultAsync(fileResult);
        }
        catch (Exception ex) { SetError($"Failed to select file: {ex.Message}"); }
    }

    /// <summary>
    /// The type is set before the picker opens, so both the importer and the spinner state use it.
    /// </summary>
    private async Task PickAndImportAsync(FileType fileType)
    {
        _isErrorState = false;
        _isWorking = true;
        _selectedFileType = fileType;
        StateHasChanged();

        try
        {
            var response = await FilePickerService.PickAsync(fileType, false);
            if (!response.Success) { _isWorking = false; StateHasChanged(); return; }

            var fileResult = response.FileResults?.FirstOrDefault();
            if (fileResult == null) { _isWorking = false; StateHasChanged(); return; }

            await ImportFileResultAsync(fileResult);
        }
        catch (Exception ex) { SetError($"Failed to select file: {ex.Message}"); }
    }

    /// <summary>
    /// Opens the stream only to read its length. Once the size check passes, the path is shown and
    /// the entity is cleared, which is the IsProcessing state; the import then runs on the thread
    /// pool.
    /// </summary>
    private async Task ImportFileResultAsync(Microsoft.Maui.Storage.FileResult fileResult)
    {
        try
        {
            using var stream = await fileResult.OpenReadAsync();
            // With the default limit, a 60 MB file (62,914,560 bytes) exceeds 52,428,800. The MB
            // figure uses integer division, so a limit of 10,000,000 bytes is shown as 9 MB.
            if (stream.Length > MaxFileSizeBytes)
            {
                SetError($"File too large. Max {MaxFileSizeBytes / 1048576} MB.");
                return;
            }

            _selectedFile = null;
            _selectedFilePath = fileResult.FullPath;
            _fileSize = stream.Length;
            _isErrorState = false;
            StateHasChanged();

            // Path and type are copied before leaving the UI thread so that later picks cannot
            // change what this import uses.
            var capturedPath = fileResult.FullPath;
            var capturedType = _selectedFileType;

            await Task.Run(() =>
            {
                var processor = GetFileProcessor(capturedType);
                // SetError re-renders the component, so it is marshalled back through InvokeAsync.
                // The InvokeAsync calls here are not awaited, so Task.Run finishes once that work
                // is queued.
                if (processor == null) { InvokeAsync(() => SetError("File processor not available.")); return; }

                var importResult = processor.ImportFileFromLocalPath(capturedPath);

                InvokeAsync(async () =>
                {
                    // If another file was picked meanwhile, the path differs and this stale result
                    // is dropped.
                    if (_selectedFilePath != capturedPath) return;

                    if (!importResult.Success) { SetError(importResult.Message ?? "Failed to import file."); return; }

                    SetSelectedFile(importResult.File);
                    Telemetry.Log("screen_design_media_uploaded", ("setting_key", SettingKey), ("file_type", capturedType.ToString()), ("file_size", (double)_fileSize), ("local_id", importResult.File?.LocalId ?? -1));
                    _isWorking = false;
                    _isInheriting = false;
                    // Saving after SetSelectedFile puts the new LocalId and CloudId into the
                    // entry. Clearing _isInheriting first lets the later Synced event save too.
                    await SaveToServiceAsync();
                    StateHasChanged();
                });
            });
        }
        catch (Exception ex) { SetError($"Import failed: {ex.Message}"); }
    }

    /// <summary>
    /// The checkbox sends a bool. Toggling an inherited state detaches it from the fallback: the
    /// inherited file is dropped, so the saved entry carries LocalId -1.
    /// </summary>
    private async Task OnToggleChanged(ChangeEventArgs e)
    {
        _isToggled = (bool)e.Value!;
        _showTypeChooser = false;
        if (_isInheriting)
        {
            UnsubscribeFromFile();
            _selectedFile = null;
            _selectedFilePath = "";
            _fileSize = 0;
            _isInheriting = false;
        }
        await SaveToServiceAsync();
    }

    /// <summary>
    /// Stops playback, clears the selection, progress and error, and saves an empty entry; the
    /// toggle and type keep their values.
    /// </summary>
    private async Task OnDeleteClicked()
    {
        if (_isAudioPlaying) { try { await JS.InvokeVoidAsync("eval", $"document.getElementById('fp-audio-{SettingKey}').pause()"); } catch { } _isAudioPlaying = false; }
        _audioSrc = "";
        UnsubscribeFromFile();
        _selectedFile = null;
        _selectedFilePath = "";
        _fileSize = 0;
        _progress = 0;
        _isErrorState = false;
        _errorMessage = "";
        _showTypeChooser = false;
        _isInheriting = false;
        await SaveToServiceAsync();
    }

    /// <summary>
    /// Does the same as delete but also resets the toggle to its default, which is DefaultOn, or on
    /// when the toggle is hidden.
    /// </summary>
    private async Task OnRestoreClicked()
    {
        if (_isAudioPlaying) { try { await JS.InvokeVoidAsync("eval", $"document.getElementById('fp-audio-{SettingKey}').pause()"); } catch { } _isAudioPlaying = false; }
        _audioSrc = "";
        _showTypeChooser = false;
        _isErrorState = false;
        _errorMessage = "";
        _progress = 0;
        UnsubscribeFromFile();
        _selectedFile = null;
        _selectedFilePath = "";
        _fileSize = 0;
        _isInheriting = false;
        _isToggled = DefaultOn || !ShowToggle;
        await SaveToServiceAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Previewing the default image sets the type to Image so the overlay renders an img element.
    /// That type is also what a later save writes.
    /// </summary>
    private async Task OnPreviewClicked()
    {
        if (ShowingDefault)
        {
            _selectedFileType = FileType.Image;
            _previewSrc = DefaultImageSrc;
            _showPreview = true;
            StateHasChanged();
            return;
        }

        // Nothing can be previewed during the import gap, where a path exists but no entity does.
        if (_selectedFile == null || !HasFileSelected) return;

        if (_selectedFileType == FileType.Audio)
        {
            await ToggleAudioPlayback();
            return;
        }

        try
        {
            // A video must exist at its local path. It is served through MediaServer under a name
            // derived from SettingKey, and its MIME type defaults to video/mp4.
            if (_selectedFileType == FileType.Video)
            {
                var videoFile = _selectedFile;
                var vPath = videoFile.LocalPath;
                if (string.IsNullOrEmpty(vPath) || !FileHelper.Exists(vPath)) return;

                var mime = string.IsNullOrWhiteSpace(videoFile.MimeType) ? "video/mp4" : videoFile.MimeType;
                _previewSrc = MediaServer.RegisterFile($"fp-preview-{SettingKey}", vPath!, mime);
                _showPreview = true;
                StateHasChanged();
                return;
            }

            // Other types are read fully into memory and embedded as base64, which grows the data
            // by 4/3; for example 3 MB becomes a 4 MB string. The MIME type defaults to
            // image/jpeg.
            var fileBytes = _selectedFile.GetFileBytes();
            if (fileBytes == null || fileBytes.Length == 0) return;

            var mimeType = string.IsNullOrWhiteSpace(_selectedFile.MimeType) ? "image/jpeg" : _selectedFile.MimeType;
            _previewSrc = $"data:{mimeType};base64,{Convert.ToBase64String(fileBytes)}";
            _showPreview = true;
            StateHasChanged();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Pausing just pauses the element. Playing builds the data URI once, re-renders so the hidden
    /// element receives it, and waits 50 ms before calling play().
    /// </summary>
    private async Task ToggleAudioPlayback()
    {
        var audioId = $"fp-audio-{SettingKey}";
        if (_isAudioPlaying)
        {
            try { await JS.InvokeVoidAsync("eval", $"document.getElementById('{audioId}').pause()"); } catch { }
            _isAudioPlaying = false;
            StateHasChanged();
            return;
        }
        try
        {
            if (string.IsNullOrEmpty(_audioSrc))
            {
                var fileBytes = _selectedFile!.GetFileBytes();
                if (fileBytes == null || fileBytes.Length == 0) return;
                var mimeType = string.IsNullOrWhiteSpace(_selectedFile.MimeType) ? "audio/mpeg" : _selectedFile.MimeType;
                _audioSrc = $"data:{mimeType};base64,{Convert.ToBase64String(fileBytes)}";
                StateHasChanged();
                await Task.Delay(50);
            }
            // The flag is set before play() so the button shows Pause, and it is reset if the
            // interop call throws.
            _isAudioPlaying = true;
            StateHasChanged();
            await JS.InvokeVoidAsync("eval", $"document.getElementById('{audioId}').play()");
        }
        catch (Exception) { _isAudioPlaying = false; }
    }

    /// <summary>
    /// Clearing the source means the next play rebuilds it from the file bytes.
    /// </summary>
    private void OnAudioEnded()
    {
        _isAudioPlaying = false;
        _audioSrc = "";
        StateHasChanged();
    }

    private void ClosePreview()
    {
        _showPreview = false;
        _previewSrc = "";
        StateHasChanged();
    }

    /// <summary>
    /// The old entity's handler is removed before replacing it, otherwise events from that entity
    /// would keep updating this row. The shown path prefers OriginalPath, then LocalPath, then
    /// FileName.
    /// </summary>
    private void SetSelectedFile(FileLocalEntity? file)
    {
        UnsubscribeFromFile();
        _selectedFile = file;
        if (_selectedFile == null)
        {
            _selectedFilePath = "";
            return;
        }
        _selectedFile.SyncStatusUpdated += OnSyncStatusUpdated;
        _selectedFilePath = !string.IsNullOrEmpty(_selectedFile.OriginalPath) ? _selectedFile.OriginalPath
                          : !string.IsNullOrEmpty(_selectedFile.LocalPath)    ? _selectedFile.LocalPath
                          : (_selectedFile.FileName ?? "");
    }

    /// <summary>
    /// Only removes the handler; callers clear _selectedFile themselves.
    /// </summary>
    private void UnsubscribeFromFile()
    {
        if (_selectedFile != null) _selectedFile.SyncStatusUpdated -= OnSyncStatusUpdated;
    }

    /// <summary>
    /// The event may arrive on another thread, so the handling is marshalled through InvokeAsync.
    /// Syncing updates the progress, SyncFailed sets an error, and Synced saves so the CloudId is
    /// stored; other statuses only re-render.
    /// </summary>
    private void OnSyncStatusUpdated(object? sender, EventArgs e)
    {
        InvokeAsync(async () =>
        {
            if (_selectedFile == null) return;
            switch (_selectedFile.CurrentSyncStatus)
            {
                case SyncStatus.Syncing:
                    _progress = _selectedFile.CloudSyncronizationProgress;
                    break;
                case SyncStatus.SyncFailed:
                    _progress = 0;
                    // A video that the sync service rejects as invalid media gets the localized
                    // message; otherwise the entity's Error is used, or a generic text when that
                    // is null.
                    var msg = _selectedFile is VideoLocalEntity vfile && VideoCloudSyncService.IsRejectedAsInvalidMedia(vfile)
                        ? L10n["InvalidMediaFormatMessage"]
                        : _selectedFile.Error ?? "Sync failed.";
                    SetError(msg);
                    return;
                case SyncStatus.Synced:
                    // An inherited file belongs to the fallback setting, so its sync is not saved
                    // under this key.
                    if (!_isInheriting) await SaveToServiceAsync();
                    Telemetry.Log("screen_design_media_sync_completed", ("setting_key", SettingKey), ("file_type", _selectedFileType.ToString()), ("file_size", (double)_fileSize), ("local_id", _selectedFile.LocalId));
                    break;
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Reacts only to this key or the fallback key. The reload runs on the renderer with _isLoaded
    /// cleared so it cannot trigger a save.
    /// </summary>
    private async void OnExternalSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key != SettingKey && (string.IsNullOrEmpty(FallbackSettingKey) || e.Key != FallbackSettingKey)) return;
        await InvokeAsync(async () => { _isLoaded = false; await LoadFromServiceAsync(); _isLoaded = true; StateHasChanged(); });
    }

    /// <summary>
    /// Entries are trimmed, empty entries are skipped and duplicates removed; for example "video, ,
    /// AUDIO, video" gives [Video, Audio]. Names that fail to parse are dropped.
    /// </summary>
    private void ResolveFileTypes()
    {
        _resolvedFileTypes = (AllowedFileTypes ?? "Image")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => Enum.TryParse<FileType>(s, ignoreCase: true, out var ft) ? ft : (FileType?)null)
            .Where(ft => ft.HasValue)
            .Select(ft => ft!.Value)
            .Distinct()
            .ToList();

        // An empty result falls back to Image, and the current type is moved into the allowed set
        // if it is not already there.
        if (_resolvedFileTypes.Count == 0) _resolvedFileTypes.Add(FileType.Image);
        if (!_resolvedFileTypes.Contains(_selectedFileType)) _selectedFileType = _resolvedFileTypes[0];
    }

    /// <summary>
    /// Exceptions from the mapper become null, which callers treat as "no processor for this type".
    /// </summary>
    private IFileProcessorService? GetFileProcessor(FileType ft)
    {
        try { return FileTypeMapper.GetFileProcessorService(ft); } catch { return null; }
    }

    /// <summary>
    /// The reason is passed through TelemetryScrub before logging. Clearing _isWorking re-enables
    /// upload so the user can retry.
    /// </summary>
    private void SetError(string msg)
    {
        Telemetry.Log("screen_design_media_upload_failed", ("setting_key", SettingKey), ("file_type", _selectedFileType.ToString()), ("reason", TelemetryScrub.Scrub(msg)));
        _errorMessage = msg;
        _isErrorState = true;
        _isWorking = false;
        StateHasChanged();
    }

    /// <summary>
    /// Types other than Image, Video and Audio map to "photo".
    /// </summary>
    private static string GetTypeIconClass(FileType ft) => ft switch
    {
        FileType.Image => "photo",
        FileType.Video => "video",
        FileType.Audio => "audio",
        _ => "photo"
    };

    /// <summary>
    /// Types without a fixed label show their enum name.
    /// </summary>
    private static string GetTypeLabel(FileType ft) => ft switch
    {
        FileType.Image => "Photo",
        FileType.Video => "Video",
        FileType.Audio => "Audio",
        _ => ft.ToString()
    };

    /// <summary>
    /// Types other than Image, Video and Audio get an empty string.
    /// </summary>
    private static string GetTypeIconSvg(FileType ft) => ft switch
    {
        FileType.Image => """<svg width="20" height="20" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><rect x="3" y="3" width="18" height="18" rx="2"/><circle cx="8.5" cy="8.5" r="1.5"/><polyline points="21 15 16 10 5 21"/></svg>""",
        FileType.Video => """<svg width="20" height="20" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><polygon points="23 7 16 12 23 17 23 7"/><rect x="1" y="5" width="15" height="14" rx="2"/></svg>""",
        FileType.Audio => """<svg width="20" height="20" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><path d="M9 18V5l12-2v13"/><circle cx="6" cy="18" r="3"/><circle cx="18" cy="16" r="3"/></svg>""",
        _ => ""
    };

    /// <summary>
    /// The same icons at 16 pixels, used in the type chooser popover.
    /// </summary>
    private static string GetSmallTypeIconSvg(FileType ft) => ft switch
    {
        FileType.Image => """<svg width="16" height="16" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><rect x="3" y="3" width="18" height="18" rx="2"/><circle cx="8.5" cy="8.5" r="1.5"/><polyline points="21 15 16 10 5 21"/></svg>""",
        FileType.Video => """<svg width="16" height="16" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><polygon points="23 7 16 12 23 17 23 7"/><rect x="1" y="5" width="15" height="14" rx="2"/></svg>""",
        FileType.Audio => """<svg width="16" height="16" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round"><path d="M9 18V5l12-2v13"/><circle cx="6" cy="18" r="3"/><circle cx="18" cy="16" r="3"/></svg>""",
        _ => ""
    };

    /// <summary>
    /// Lets a parent clear the file the same way the delete action does, which keeps the toggle and
    /// saves an empty entry.
    /// </summary>
    public async Task ClearAsync() => await OnDeleteClicked();
}
