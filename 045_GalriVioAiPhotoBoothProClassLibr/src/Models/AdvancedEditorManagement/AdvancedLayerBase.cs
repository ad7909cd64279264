/*
 * Holds the editable state of one layer on a design canvas (position, size, rotation, fills, text,
 * media, buttons and live-preview placement) and raises change notifications so bound views
 * re-read it. Geometry is kept in three linked forms: design units (ScaleX, ScaleY, ScaleWidth,
 * ScaleHeight), display pixels (X, Y, Width, Height, which multiply in DisplayScale), and canvas
 * ratios in private fields that CalculateCanvasRatios refreshes after most geometry changes. On a
 * canvas resize, UpdateCanvasSize rebuilds bounds from those ratios, except for a filled live
 * preview, while UpdateCanvasSizeProportional keeps the size and moves the layer by which third of
 * the canvas its centre lies in. Both then reapply the alignment snap or the live-preview fit. A
 * skip flag lets batched writes defer ratio updates, and GetDtoModel flattens the state into a
 * transfer object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using GalriVio.AiPhotoBoothProClassLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.PhotoCaptureFlowLibrary.Enums;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Models.AdvancedEditorManagement;

/// <summary>
/// Derived layer types supply GetDisplayName and may override the virtual capability flags, the
/// canvas-update methods and CalculateCanvasRatios.
/// </summary>
public abstract class AdvancedLayerBase : INotifyPropertyChanged
{
    /// <summary>
    /// Each new instance gets a fresh GUID string, which GetDtoModel exports as the layer Id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; }
    public AdvancedLayerType LayerType { get; set; }

    /// <summary>
    /// GetDtoModel exports this value twice, as both OrderId and ZIndex.
    /// </summary>
    public int ZIndex
    {
        get => _zIndex;
        set => SetProperty(ref _zIndex, value);
    }
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    private int _zIndex;
    private bool _isSelected;

    private double _x;
    /// <summary>
    /// X is in display pixels, i.e. ScaleX times DisplayScale. A real change raises X and ScaleX
    /// and recomputes the ratios. While the skip flag is set only X is raised, which is why
    /// UpdatePositionFromCanvasRatio raises ScaleX itself afterwards.
    /// </summary>
    public double X
    {
        get => _x;
        set
        {
            if (SetProperty(ref _x, value) && !_skipRatioCalculation)
            {
                OnPropertyChanged(nameof(ScaleX));
                CalculateCanvasRatios();
            }
        }
    }

    private double _y;
    /// <summary>
    /// Same rules as X on the vertical axis, paired with ScaleY.
    /// </summary>
    public double Y
    {
        get => _y;
        set
        {
            if (SetProperty(ref _y, value) && !_skipRatioCalculation)
            {
                OnPropertyChanged(nameof(ScaleY));
                CalculateCanvasRatios();
            }
        }
    }

    /// <summary>
    /// _width and _height hold the design-unit size before CustomScale, exposed as ScaleWidth and
    /// ScaleHeight; a new layer starts at 200 by 150.
    /// </summary>
    private double _width = 200;
    /// <summary>
    /// Width is derived, not stored: ScaleWidth times CustomScale times DisplayScale. With
    /// ScaleWidth 200, CustomScale 2 and DisplayScale 0.5 it reads 200. Setting it to 300 gives
    /// ScaledWidth 600 and then ScaleWidth 300. Negative input becomes 0.
    /// </summary>
    public double Width
    {
        get => ScaledWidth * DisplayScale;
        set
        {
            var scaledValue = Math.Max(0, value) / DisplayScale;
            ScaledWidth = scaledValue;
        }
    }

    private double _height = 150;
    /// <summary>
    /// Mirrors Width on the vertical axis, going through ScaledHeight to ScaleHeight.
    /// </summary>
    public double Height
    {
        get => ScaledHeight * DisplayScale;
        set
        {
            var scaledValue = Math.Max(0, value) / DisplayScale;
            ScaledHeight = scaledValue;
        }
    }

    /// <summary>
    /// Canvas size in design units. These are plain auto-properties that raise no notification.
    /// Ratio calculation and snapping return early while either dimension is zero or negative.
    /// </summary>
    public double CanvasWidth { get; set; } = 1920;
    public double CanvasHeight { get; set; } = 1080;

    /// <summary>
    /// Design-unit rectangle for a live-preview layer. In this class it is written only by
    /// UpdatePositionFromLivePreviewFit for non-Custom fits, and ScaleRenderX and ScaleRenderY read
    /// it.
    /// </summary>
    private double _safeDesignX;
    private double _safeDesignY;
    private double _safeDesignWidth;
    private double _safeDesignHeight;

    /// <summary>
    /// Layer bounds as fractions of the canvas, computed from design units by CalculateCanvasRatios
    /// and turned back into bounds by UpdatePositionFromCanvasRatio. Until the first calculation
    /// they describe a half-canvas box at the top-left, 960 by 540 on the default canvas.
    /// </summary>
    private double _ratioX;
    private double _ratioY;
    private double _ratioWidth = 0.5;
    private double _ratioHeight = 0.5;

    /// <summary>
    /// Design-unit X. Setting it multiplies by DisplayScale and goes through X, so notification and
    /// ratio updates follow X's rules; at DisplayScale 0.5, ScaleX 480 stores X 240.
    /// </summary>
    public double ScaleX
    {
        get => X / DisplayScale;
        set => X = value * DisplayScale;
    }

    public double ScaleY
    {
        get => Y / DisplayScale;
        set => Y = value * DisplayScale;
    }

    /// <summary>
    /// The render position follows the SafeDesign rectangle, not ScaleX or ScaleY, so it moves only
    /// when that rectangle is written.
    /// </summary>
    public double ScaleRenderX => SafeDesignX;
    public double ScaleRenderY => SafeDesignY;

    /// <summary>
    /// ScaleWidth is the stored size, before CustomScale. Normally a real change raises ScaleWidth,
    /// ScaledWidth and Width and recomputes ratios.
    /// </summary>
    public double ScaleWidth
    {
        get => _width;
        set
        {
            var clampedValue = Math.Max(0, value);
            // Skip mode bypasses SetProperty: the field is written and ScaledWidth and Width are
            // raised, but ScaleWidth itself is not raised and the ratios are left as they were.
            // The caller raises the name and recalculates once the batch ends.
            if (_skipRatioCalculation)
            {
                if (!Equals(_width, clampedValue))
                {
                    _width = clampedValue;
                    OnPropertyChanged(nameof(ScaledWidth));
                    OnPropertyChanged(nameof(Width));
                }
            }
            else if (SetProperty(ref _width, clampedValue))
            {
                OnPropertyChanged(nameof(ScaledWidth));
                OnPropertyChanged(nameof(Width));
                CalculateCanvasRatios();
            }
        }
    }

    /// <summary>
    /// Same two paths as ScaleWidth, for the vertical size.
    /// </summary>
    public double ScaleHeight
    {
        get => _height;
        set
        {
            var clampedValue = Math.Max(0, value);
            if (_skipRatioCalculation)
            {
                if (!Equals(_height, clampedValue))
                {
                    _height = clampedValue;
                    OnPropertyChanged(nameof(ScaledHeight));
                    OnPropertyChanged(nameof(Height));
                }
            }
            else if (SetProperty(ref _height, clampedValue))
            {
                OnPropertyChanged(nameof(ScaledHeight));
                OnPropertyChanged(nameof(Height));
                CalculateCanvasRatios();
            }
        }
    }

    /// <summary>
    /// Raising ScaleRenderX here keeps bindings to the render position in step, because that
    /// property has no field of its own.
    /// </summary>
    public double SafeDesignX
    {
        get => _safeDesignX;
        set
        {
            if (SetProperty(ref _safeDesignX, value))
            {
                OnPropertyChanged(nameof(ScaleRenderX));
            }
        }
    }

    public double SafeDesignY
    {
        get => _safeDesignY;
        set
        {
            if (SetProperty(ref _safeDesignY, value))
            {
                OnPropertyChanged(nameof(ScaleRenderY));
            }
        }
    }

    /// <summary>
    /// Negative sizes are clamped to 0.
    /// </summary>
    public double SafeDesignWidth
    {
        get => _safeDesignWidth;
        set => SetProperty(ref _safeDesignWidth, Math.Max(0, value));
    }

    public double SafeDesignHeight
    {
        get => _safeDesignHeight;
        set => SetProperty(ref _safeDesignHeight, Math.Max(0, value));
    }

    /// <summary>
    /// ScaledWidth is ScaleWidth times CustomScale, and setting it divides back: at CustomScale 2,
    /// a ScaledWidth of 400 stores 200. Alignment snapping measures the layer with this value.
    /// </summary>
    public double ScaledWidth
    {
        get => ScaleWidth * CustomScale;
        set => ScaleWidth = value / CustomScale;
    }

    public double ScaledHeight
    {
        get => ScaleHeight * CustomScale;
        set => ScaleHeight = value / CustomScale;
    }

    private double _angle;
    public double Angle
    {
        get => _angle;
        // C#'s % keeps the sign of the input, so 370 becomes 10, -370 becomes -10 and -90 stays
        // -90. The stored angle therefore lies strictly between -360 and 360.
        set => SetProperty(ref _angle, value % 360);
    }

    private double _cornerRadius;
    /// <summary>
    /// Clamped to 0. ScaleCornerRadius reads it divided by DisplayScale. Unlike X and Y, a
    /// DisplayScale change does not rescale it, so that design-unit reading shifts with the scale.
    /// GetDtoModel exports this value rather than the scaled one.
    /// </summary>
    public double CornerRadius
    {
        get => _cornerRadius;
        set
        {
            if (SetProperty(ref _cornerRadius, Math.Max(0, value)))
            {
                OnPropertyChanged(nameof(ScaleCornerRadius));
            }
        }
    }

    public double ScaleCornerRadius
    {
        get => CornerRadius / DisplayScale;
        set => CornerRadius = value * DisplayScale;
    }

    private double _displayScale = 1.0;
    public double DisplayScale
    {
        get => _displayScale;
        set
        {
            // Exact comparison, so any difference runs the full rescale and notification pass.
            if (_displayScale == value) return;

            // Keeps ScaleX and ScaleY fixed across the change by converting the old display
            // position back to design units and re-multiplying: X 200 at scale 0.5 (ScaleX 400)
            // becomes X 400 at scale 1.0. Sizes are stored in design units, so only positions need
            // rewriting.
            var oldScale = _displayScale;
            var oldRenderX = _x / oldScale;
            var oldRenderY = _y / oldScale;

            _displayScale = value;

            // The fields are written directly, bypassing X's setter and its ratio update. Ratios
            // need no update because design units do not move.
            _x = oldRenderX * value;
            _y = oldRenderY * value;

            // Every value derived from DisplayScale is announced: the design-unit names first,
            // then the display-pixel ones.
            OnPropertyChanged(nameof(DisplayScale));
            OnPropertyChanged(nameof(ScaleX));
            OnPropertyChanged(nameof(ScaleY));
            OnPropertyChanged(nameof(ScaleWidth));
            OnPropertyChanged(nameof(ScaleHeight));
            OnPropertyChanged(nameof(ScaleCornerRadius));
            OnPropertyChanged(nameof(FinalScale));
            OnPropertyChanged(nameof(ScaledWidth));
            OnPropertyChanged(nameof(ScaledHeight));
            OnPropertyChanged(nameof(DisplayFontSize));

            OnPropertyChanged(nameof(X));
            OnPropertyChanged(nameof(Y));
            OnPropertyChanged(nameof(Width));
            OnPropertyChanged(nameof(Height));
        }
    }

    private double _customScale = 1.0;
    public double CustomScale
    {
        get => _customScale;
        set
        {
            // Clamped to the range 0.1 to 10, so 0 becomes 0.1 and 25 becomes 10. The stored size
            // is untouched; only the derived ScaledWidth, Width and related readings change.
            if (SetProperty(ref _customScale, Math.Max(0.1, Math.Min(10.0, value))))
            {
                OnPropertyChanged(nameof(FinalScale));
                OnPropertyChanged(nameof(ScaledWidth));
                OnPropertyChanged(nameof(ScaledHeight));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
            }
        }
    }

    /// <summary>
    /// Combined factor from design size to display size; CustomScale 2 with DisplayScale 0.5 gives
    /// 1.
    /// </summary>
    public double FinalScale => CustomScale * DisplayScale;

    private bool _hasCustomScale;
    public bool HasCustomScale
    {
        get => _hasCustomScale;
        set => SetProperty(ref _hasCustomScale, value);
    }

    private bool _hasGradient;
    public bool HasGradient
    {
        get => _hasGradient;
        set => SetProperty(ref _hasGradient, value);
    }

    private string _gradientStartColor;
    public string GradientStartColor
    {
        get => _gradientStartColor;
        set => SetProperty(ref _gradientStartColor, value);
    }

    private string _gradientEndColor;
    public string GradientEndColor
    {
        get => _gradientEndColor;
        set => SetProperty(ref _gradientEndColor, value);
    }

    private bool _hasSolidColor;
    public bool HasSolidColor
    {
        get => _hasSolidColor;
        set => SetProperty(ref _hasSolidColor, value);
    }

    private string _solidColor = "#FFFFFF";
    public string SolidColor
    {
        get => _solidColor;
        set => SetProperty(ref _solidColor, value);
    }

    private GradientDirection _gradientDirection;
    public GradientDirection GradientDirection
    {
        get => _gradientDirection;
        set => SetProperty(ref _gradientDirection, value);
    }

    private ImageLocalEntity _image;
    public ImageLocalEntity Image
    {
        get => _image;
        set
        {
            // The setter always raises Image, even when the same entity is set again. ImageSource
            // is taken from the entity's LocalPath through FileLocalEntity and raises only when
            // the path changes.
            _image = value;
            ImageSource = ((FileLocalEntity)value)?.LocalPath;
            OnPropertyChanged(nameof(Image));
        }
    }

    private string _imageSource;
    public string ImageSource
    {
        get => _imageSource;
        // The private setter means ImageSource changes only through Image.
        private set => SetProperty(ref _imageSource, value);
    }

    private VideoLocalEntity _video;
    public VideoLocalEntity Video
    {
        get => _video;
        // Same pattern as Image, plus HasVideo, which is raised both here and when VideoSource
        // changes.
        set
        {
            _video = value;
            VideoSource = ((FileLocalEntity)value)?.LocalPath;
            OnPropertyChanged(nameof(Video));
            OnPropertyChanged(nameof(HasVideo));
        }
    }

    private string _videoSource;

    public string VideoSource
    {
        get => _videoSource;
        private set
        {
            if (SetProperty(ref _videoSource, value))
            {
                OnPropertyChanged(nameof(HasVideo));
            }
        }
    }

    /// <summary>
    /// True only for a path with at least one non-whitespace character; a null or empty LocalPath
    /// leaves it false.
    /// </summary>
    public bool HasVideo => !string.IsNullOrWhiteSpace(VideoSource);

    private string _text = "Enter Text";
    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value);
    }

    private string _textForegroundColor = "#000000";
    public string TextForegroundColor
    {
        get => _textForegroundColor;
        set => SetProperty(ref _textForegroundColor, value);
    }

    private string _foregroundColor = "#000000";
    public string ForegroundColor
    {
        get => _foregroundColor;
        set => SetProperty(ref _foregroundColor, value);
    }

    private ShapeType _shapeType;
    public ShapeType ShapeType
    {
        get => _shapeType;
        set => SetProperty(ref _shapeType, value);
    }

    private AlignmentType _selectedAlignmentType = AlignmentType.TopLeft;
    public AlignmentType SelectedAlignmentType
    {
        get => _selectedAlignmentType;
        set
        {
            if (SetProperty(ref _selectedAlignmentType, value))
            {
                OnPropertyChanged(nameof(Alignment));
            }
        }
    }
    /// <summary>
    /// Alignment is the setter that moves the layer. A new value updates SelectedAlignmentType,
    /// raising both names, and then snaps. Setting SelectedAlignmentType directly changes the value
    /// without moving anything.
    /// </summary>
    public AlignmentType Alignment
    {
        get => SelectedAlignmentType;
        set
        {
            if (SelectedAlignmentType != value)
            {
                SelectedAlignmentType = value;
                UpdatePositionFromAlignment(value);
            }
        }
    }

    private bool _isMovementLocked;
    /// <summary>
    /// The alignment and live-preview snapping write this flag: true for any fixed placement, false
    /// for Custom.
    /// </summary>
    public bool IsMovementLocked
    {
        get => _isMovementLocked;
        set => SetProperty(ref _isMovementLocked, value);
    }

    private SessionButtonsIcon _sessionButtonsIcon;
    public SessionButtonsIcon SessionButtonsIcon
    {
        get => _sessionButtonsIcon;
        set
        {
            if (SetProperty(ref _sessionButtonsIcon, value))
            {
                OnPropertyChanged(nameof(ShowCustomButtons));
            }
        }
    }

    /// <summary>
    /// Recomputed on every read from SessionButtonsIcon, whose setter raises this name.
    /// </summary>
    public bool ShowCustomButtons => SessionButtonsIcon == SessionButtonsIcon.UseCustom;

    /// <summary>
    /// MAUI's implicit conversion from string turns these file names into image sources.
    /// </summary>
    private ImageSource _photoIconSource = "cameraicon.png";
    public ImageSource PhotoIconSource
    {
        get => _photoIconSource;
        set => SetProperty(ref _photoIconSource, value);
    }

    private ImageSource _gifIconSource = "gif.png";
    public ImageSource GifIconSource
    {
        get => _gifIconSource;
        set => SetProperty(ref _gifIconSource, value);
    }

    private ImageSource _videoIconSource = "videoicon.png";
    public ImageSource VideoIconSource
    {
        get => _videoIconSource;
        set => SetProperty(ref _videoIconSource, value);
    }

    private ImageSource _boomerangIconSource = "boomerangicon.png";
    public ImageSource BoomerangIconSource
    {
        get => _boomerangIconSource;
        set => SetProperty(ref _boomerangIconSource, value);
    }

    private bool _mirrorLivePreview;
    public bool MirrorLivePreview
    {
        get => _mirrorLivePreview;
        set => SetProperty(ref _mirrorLivePreview, value);
    }

    private LivePreviewFit _livePreviewFit = LivePreviewFit.Fill;
    public LivePreviewFit LivePreviewFit
    {
        get => _livePreviewFit;
        // Switching fit first settles a remembered live-preview box, then places the layer by the
        // new fit.
        set
        {
            // The old fit is captured before SetProperty so the branches below can tell which fit
            // was left.
            var oldFit = _livePreviewFit;
            if (SetProperty(ref _livePreviewFit, value))
            {
                // Entering Fill from another fit with nothing remembered saves the current bounds
                // first, so leaving Fill later has a size to return to.
                if (value == LivePreviewFit.Fill &&
                    oldFit != LivePreviewFit.Fill &&
                    _livePreviewStoredWidth == null)
                {
                    StoreLivePreviewSize();
                }

                // True when the remembered size matches the full canvas within one unit, meaning
                // restoring it would give back a canvas-filling box.
                var hasValidStoredSize = _livePreviewStoredWidth != null &&
                                         Math.Abs(_livePreviewStoredWidth.Value - CanvasWidth) < 1 &&
                                         _livePreviewStoredHeight != null &&
                                         Math.Abs(_livePreviewStoredHeight.Value - CanvasHeight) < 1;

                // A current width more than one unit away from the canvas width counts as a manual
                // resize.
                var isManuallyResized = ScaleWidth > 0 && Math.Abs(ScaleWidth - CanvasWidth) > 1;

                // The memory is replaced when nothing is remembered, when leaving Fill with a
                // canvas-sized memory, or after a manual resize. A resized layer remembers its own
                // bounds; otherwise a centred third of the canvas is used. Switching a filled 1920
                // by 1080 layer to Center remembers 640 by 360 at (640, 360), and Center then
                // restores that size.
                if ((_livePreviewStoredWidth == null ||
                     (oldFit == LivePreviewFit.Fill && hasValidStoredSize)) ||
                    isManuallyResized)
                {
                    if (isManuallyResized)
                    {
                        _livePreviewStoredWidth = ScaleWidth;
                        _livePreviewStoredHeight = ScaleHeight;
                        _livePreviewStoredX = ScaleX;
                        _livePreviewStoredY = ScaleY;
                    }
                    else
                    {
                        _livePreviewStoredWidth = CanvasWidth / 3;
                        _livePreviewStoredHeight = CanvasHeight / 3;
                        _livePreviewStoredX = (CanvasWidth - _livePreviewStoredWidth.Value) / 2;
                        _livePreviewStoredY = (CanvasHeight - _livePreviewStoredHeight.Value) / 2;
                    }
                }

                // Placement runs after the memory is settled because Center, Top, Bottom and
                // Custom all read it.
                UpdatePositionFromLivePreviewFit(value);

                RefreshLayoutProperties();

                OnPropertyChanged(nameof(ScaledWidth));
                OnPropertyChanged(nameof(ScaledHeight));
            }
        }
    }

    private string _selectedFontFamilyType = "Inter";
    public string SelectedFontFamilyType
    {
        get => _selectedFontFamilyType;
        set
        {
            if (SetProperty(ref _selectedFontFamilyType, value))
            {
                OnPropertyChanged(nameof(SelectedFontFamily));
            }
        }
    }

    private FontWeightType _selectedFontWeightType = FontWeightType.Normal;
    /// <summary>
    /// Also raises CurrentFontFamilyAlias, whose text is built from the weight's display name.
    /// </summary>
    public FontWeightType SelectedFontWeightType
    {
        get => _selectedFontWeightType;
        set
        {
            if (SetProperty(ref _selectedFontWeightType, value))
            {
                OnPropertyChanged(nameof(SelectedFontWeight));
                OnPropertyChanged(nameof(CurrentFontFamilyAlias));
            }
        }
    }

    private double _selectedFontSizeType = 16;
    public double SelectedFontSizeType
    {
        get => _selectedFontSizeType;
        set
        {
            // DisplayFontSize depends on this size and on DisplayScale, so both setters raise it.
            if (SetProperty(ref _selectedFontSizeType, value))
            {
                OnPropertyChanged(nameof(SelectedFontSize));
                OnPropertyChanged(nameof(DisplayFontSize));
            }
        }
    }

    private TextAlignType _selectedTextAlignType = TextAlignType.Center;
    public TextAlignType SelectedTextAlignType
    {
        get => _selectedTextAlignType;
        set
        {
            if (SetProperty(ref _selectedTextAlignType, value))
            {
                OnPropertyChanged(nameof(SelectedTextAlign));
            }
        }
    }

    public string SelectedFontFamily => SelectedFontFamilyType;
    public FontWeight SelectedFontWeight => FontWeight.GetFontWeight(SelectedFontWeightType);
    public double SelectedFontSize => SelectedFontSizeType;
    public TextAlign SelectedTextAlign => TextAlign.GetTextAlign(SelectedTextAlignType);
    /// <summary>
    /// Font size in display pixels; 16 at DisplayScale 0.5 gives 8.
    /// </summary>
    public double DisplayFontSize => SelectedFontSize * DisplayScale;
    public string CurrentFontFamilyAlias => $"Font{SelectedFontWeight.DisplayName}";

    /// <summary>
    /// Virtual so derived layer types can turn editor features on or off. HasLivePreview changes
    /// behaviour here: without it the live-preview store, restore and placement methods return at
    /// once, and UpdateCanvasSize falls back to ratios plus alignment.
    /// </summary>
    public virtual bool HasColorPicker { get; set; }
    public virtual bool HasUploadImage { get; set; }
    public virtual bool HasFill { get; set; }
    public virtual bool HasFontAttributes { get; set; }
    public virtual bool HasTextInput { get; set; }
    public virtual bool HasShapePicker { get; set; }
    public virtual bool HasAlignmentPicker { get; set; }
    public virtual bool HasSessionButtons { get; set; }
    public virtual bool HasLivePreview { get; set; }
    public virtual bool HasQrSettings { get; set; }
    public virtual bool HasGallerySettings { get; set; }

    private bool _preserveImageAspectRatio;
    public bool PreserveImageAspectRatio
    {
        get => _preserveImageAspectRatio;
        set => SetProperty(ref _preserveImageAspectRatio, value);
    }

    public virtual bool HasTextFamily { get; set; } = true;
    public virtual bool HasTextWeight { get; set; } = true;
    public virtual bool HasTextAlign { get; set; } = true;
    public virtual bool RequiresFrameBackground { get; set; } = true;

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName supplies the calling property's name; the explicit nameof calls elsewhere
    /// announce dependent properties.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises every position and size name without changing any value, so bindings re-read geometry
    /// after fields were written without notifications.
    /// </summary>
    public void RefreshLayoutProperties()
    {
        OnPropertyChanged(nameof(X));
        OnPropertyChanged(nameof(Y));
        OnPropertyChanged(nameof(Width));
        OnPropertyChanged(nameof(Height));
        OnPropertyChanged(nameof(ScaleX));
        OnPropertyChanged(nameof(ScaleY));
        OnPropertyChanged(nameof(ScaleWidth));
        OnPropertyChanged(nameof(ScaleHeight));
        OnPropertyChanged(nameof(ScaledWidth));
        OnPropertyChanged(nameof(ScaledHeight));
    }

    /// <summary>
    /// Returns true only after a real change, judged by the type's default equality. Callers use
    /// that result to decide whether dependent names and ratio updates follow. The name raised is
    /// the calling property's.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion

    public abstract string GetDisplayName();

    public AdvancedLayerBase()
    {
    }

    /// <summary>
    /// While set, the X, Y, ScaleWidth and ScaleHeight setters skip the ratio update and the
    /// ScaleX, ScaleY, ScaleWidth and ScaleHeight notifications. Nothing resets the flag
    /// automatically, so ratios lag until false is passed and CalculateCanvasRatios runs.
    /// </summary>
    public void SetSkipRatioCalculation(bool skip)
    {
        _skipRatioCalculation = skip;
    }

    /// <summary>
    /// Writes display-pixel X and Y straight to the fields, so no change notification is raised;
    /// only the ratios follow.
    /// </summary>
    public void SetPositionSilent(double x, double y)
    {
        _x = x;
        _y = y;
        CalculateCanvasRatios();
    }

    /// <summary>
    /// Position is in display pixels. Size is divided by DisplayScale alone, so it sets ScaleWidth
    /// rather than ScaledWidth: width 100 at DisplayScale 0.5 stores 200 whatever CustomScale is.
    /// Nothing is announced; RefreshLayoutProperties can announce the result.
    /// </summary>
    public void SetBoundsSilent(double x, double y, double width, double height)
    {
        _x = x;
        _y = y;
        _width = Math.Max(0, width) / DisplayScale;
        _height = Math.Max(0, height) / DisplayScale;
        CalculateCanvasRatios();
    }

    /// <summary>
    /// Rebuilds bounds from the saved ratios against the current canvas. Ratio X 0.25 on a
    /// 1280-wide canvas gives ScaleX 320, stored as X 160 at DisplayScale 0.5.
    /// </summary>
    public virtual void UpdatePositionFromCanvasRatio()
    {
        if (CanvasWidth <= 0 || CanvasHeight <= 0) return;

        // All four target values are read before skip mode starts. Skip mode keeps each setter
        // from recalculating ratios and raising partial notifications; one recalculation and one
        // set of notifications follow.
        _skipRatioCalculation = true;

        var safeX = _ratioX * CanvasWidth;
        var safeY = _ratioY * CanvasHeight;
        var safeWidth = _ratioWidth * CanvasWidth;
        var safeHeight = _ratioHeight * CanvasHeight;

        X = safeX * DisplayScale;
        Y = safeY * DisplayScale;
        ScaleWidth = safeWidth;
        ScaleHeight = safeHeight;

        _skipRatioCalculation = false;

        // Raised by hand because skip mode suppressed these names.
        OnPropertyChanged(nameof(ScaleX));
        OnPropertyChanged(nameof(ScaleY));
        OnPropertyChanged(nameof(ScaleWidth));
        OnPropertyChanged(nameof(ScaleHeight));
        CalculateCanvasRatios();
    }
    private bool _skipRatioCalculation = false;

    /// <summary>
    /// Ratios come from design units, so DisplayScale does not affect them: ScaleX 480 on 1920
    /// gives 0.25. With a non-positive canvas the previous ratios are kept.
    /// </summary>
    public virtual void CalculateCanvasRatios()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        if (CanvasWidth <= 0 || CanvasHeight <= 0)
        {
            sw.Stop();
            return;
        }

        _ratioX = ScaleX / CanvasWidth;
        _ratioY = ScaleY / CanvasHeight;
        _ratioWidth = ScaleWidth / CanvasWidth;
        _ratioHeight = ScaleHeight / CanvasHeight;

        sw.Stop();
        var elapsed = sw.ElapsedMilliseconds;
    }

    public virtual void UpdateCanvasSize(double newWidth, double newHeight)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        // The new size is set before any placement because the ratio and snap methods read it. The
        // ratios still describe the old canvas, and that is what makes the layer scale with it.
        CanvasWidth = newWidth;
        CanvasHeight = newHeight;

        // A live preview in a fit other than Fill is first rebuilt from ratios to recover a scaled
        // size, then re-placed by its fit; Fill simply covers the new canvas. Any other layer is
        // rebuilt from ratios and re-snapped to its alignment, which for Custom only unlocks
        // movement.
        if (HasLivePreview && LivePreviewFit != LivePreviewFit.Custom)
        {
            if (LivePreviewFit != LivePreviewFit.Fill)
            {
                UpdatePositionFromCanvasRatio();
            }
            UpdatePositionFromLivePreviewFit(LivePreviewFit);
        }
        else
        {
            UpdatePositionFromCanvasRatio();
            UpdatePositionFromAlignment(SelectedAlignmentType);
        }

        sw.Stop();
        var elapsed = sw.ElapsedMilliseconds;
    }

    public virtual void UpdateCanvasSizeProportional(double newWidth, double newHeight)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        // With no valid old canvas there is nothing to anchor against, so the new size is adopted
        // and the layer stays where it is.
        if (CanvasWidth <= 0 || CanvasHeight <= 0)
        {
            CanvasWidth = newWidth;
            CanvasHeight = newHeight;
            return;
        }

        var widthRatio = newWidth / CanvasWidth;
        var heightRatio = newHeight / CanvasHeight;

        // The centre is measured with ScaleWidth and ScaleHeight, the size before CustomScale;
        // this method keeps the size unchanged.
        var layerCenterX = ScaleX + ScaleWidth / 2;
        var layerCenterY = ScaleY + ScaleHeight / 2;

        var relativeCenterX = layerCenterX / CanvasWidth;
        var relativeCenterY = layerCenterY / CanvasHeight;

        double newCenterX, newCenterY;

        // Below 0.33 the centre keeps its distance from the left edge, above 0.66 from the right
        // edge, and in between from the middle; 0.33 and 0.66 themselves fall in the middle band.
        // Going from 1920 to 1280, a 200-wide layer at ScaleX 1600 (centre 1700, 220 from the
        // right) moves to centre 1060, ScaleX 960.
        if (relativeCenterX < 0.33)
        {
            newCenterX = layerCenterX;
        }
        else if (relativeCenterX > 0.66)
        {
            var distanceFromRight = CanvasWidth - layerCenterX;
            newCenterX = newWidth - distanceFromRight;
        }
        else
        {
            var distanceFromCenter = layerCenterX - (CanvasWidth / 2);
            newCenterX = (newWidth / 2) + distanceFromCenter;
        }

        // Same three bands vertically, anchoring to the top, the middle or the bottom.
        if (relativeCenterY < 0.33)
        {
            newCenterY = layerCenterY;
        }
        else if (relativeCenterY > 0.66)
        {
            var distanceFromBottom = CanvasHeight - layerCenterY;
            newCenterY = newHeight - distanceFromBottom;
        }
        else
        {
            var distanceFromCenter = layerCenterY - (CanvasHeight / 2);
            newCenterY = (newHeight / 2) + distanceFromCenter;
        }

        var newScaleX = newCenterX - (ScaleWidth / 2);
        var newScaleY = newCenterY - (ScaleHeight / 2);

        var newWidthValue = ScaleWidth;
        var newHeightValue = ScaleHeight;

        CanvasWidth = newWidth;
        CanvasHeight = newHeight;

        // Skip mode lets the four setters write without computing ratios from a half-moved layer;
        // the single recalculation below measures against the new canvas.
        _skipRatioCalculation = true;
        ScaleX = newScaleX;
        ScaleY = newScaleY;
        ScaleWidth = newWidthValue;
        ScaleHeight = newHeightValue;
        _skipRatioCalculation = false;

        CalculateCanvasRatios();

        // Snapping and fit placement run last and override the anchored position when they apply.
        if (SelectedAlignmentType != AlignmentType.Custom)
        {
            UpdatePositionFromAlignment(SelectedAlignmentType);
        }

        if (HasLivePreview && LivePreviewFit != LivePreviewFit.Custom)
        {
            UpdatePositionFromLivePreviewFit(LivePreviewFit);
        }

        sw.Stop();
    }

    /// <summary>
    /// Snaps the layer to one of nine canvas positions and locks movement; Custom only unlocks it.
    /// Positions use ScaledWidth and ScaledHeight, so CustomScale counts: a 200-wide layer at
    /// CustomScale 2, right-aligned on 1920, gets ScaleX 1520. Size is not changed.
    /// </summary>
    private void UpdatePositionFromAlignment(AlignmentType alignment)
    {
        // A non-positive canvas returns before the lock state is touched.
        if (CanvasWidth <= 0 || CanvasHeight <= 0) return;

        if (alignment == AlignmentType.Custom)
        {
            IsMovementLocked = false;
            return;
        }

        IsMovementLocked = true;

        var width = ScaledWidth;
        var height = ScaledHeight;

        var scaleX = ScaleX;
        var scaleY = ScaleY;

        // An alignment not listed here keeps the current position but leaves movement locked.
        switch (alignment)
        {
            case AlignmentType.TopLeft:
                scaleX = 0;
                scaleY = 0;
                break;

            case AlignmentType.TopCenter:
                scaleX = (CanvasWidth - width) / 2;
                scaleY = 0;
                break;

            case AlignmentType.TopRight:
                scaleX = CanvasWidth - width;
                scaleY = 0;
                break;

            case AlignmentType.CenterLeft:
                scaleX = 0;
                scaleY = (CanvasHeight - height) / 2;
                break;

            case AlignmentType.Center:
                scaleX = (CanvasWidth - width) / 2;
                scaleY = (CanvasHeight - height) / 2;
                break;

            case AlignmentType.CenterRight:
                scaleX = CanvasWidth - width;
                scaleY = (CanvasHeight - height) / 2;
                break;

            case AlignmentType.BottomLeft:
                scaleX = 0;
                scaleY = CanvasHeight - height;
                break;

            case AlignmentType.BottomCenter:
                scaleX = (CanvasWidth - width) / 2;
                scaleY = CanvasHeight - height;
                break;

            case AlignmentType.BottomRight:
                scaleX = CanvasWidth - width;
                scaleY = CanvasHeight - height;
                break;
        }

        // Unless skip mode is on, these setters already raise the position names and update
        // ratios; the explicit recalculation covers skip mode too.
        ScaleX = scaleX;
        ScaleY = scaleY;

        CalculateCanvasRatios();
    }

    /// <summary>
    /// Places a live-preview layer by fit. Custom unlocks movement and returns to the remembered
    /// size and position; the other fits lock movement.
    /// </summary>
    internal void UpdatePositionFromLivePreviewFit(LivePreviewFit fit)
    {
        if (!HasLivePreview) return;
        if (CanvasWidth <= 0 || CanvasHeight <= 0) return;

        if (fit == LivePreviewFit.Custom)
        {
            IsMovementLocked = false;
            RestoreLivePreviewSize(true);
            return;
        }

        IsMovementLocked = true;

        switch (fit)
        {
            // Fill saves the current bounds before covering the canvas, so a later fit can return
            // to them.
            case LivePreviewFit.Fill:
                StoreLivePreviewSize();
                ScaleX = 0;
                ScaleY = 0;
                ScaleWidth = CanvasWidth;
                ScaleHeight = CanvasHeight;
                break;

            // Center, Top and Bottom take the remembered size but not its position, then centre
            // horizontally using ScaleWidth, not ScaledWidth as alignment does. Bottom on a
            // 1080-high canvas with height 360 gives ScaleY 720.
            case LivePreviewFit.Center:
                RestoreLivePreviewSize(false);
                ScaleX = (CanvasWidth - ScaleWidth) / 2;
                ScaleY = (CanvasHeight - ScaleHeight) / 2;
                break;

            case LivePreviewFit.Top:
                RestoreLivePreviewSize(false);
                ScaleX = (CanvasWidth - ScaleWidth) / 2;
                ScaleY = 0;
                break;

            case LivePreviewFit.Bottom:
                RestoreLivePreviewSize(false);
                ScaleX = (CanvasWidth - ScaleWidth) / 2;
                ScaleY = CanvasHeight - ScaleHeight;
                break;
        }

        // In this class the SafeDesign rectangle is copied only here, so the render position
        // follows the fitted bounds.
        SafeDesignWidth = ScaleWidth;
        SafeDesignHeight = ScaleHeight;
        SafeDesignX = ScaleX;
        SafeDesignY = ScaleY;

        RefreshLayoutProperties();
        OnPropertyChanged(nameof(ScaledWidth));
        OnPropertyChanged(nameof(ScaledHeight));

        CalculateCanvasRatios();
    }

    /// <summary>
    /// Remembered values are in design units, matching what RestoreLivePreviewSize writes back
    /// through the Scale setters.
    /// </summary>
    private void StoreLivePreviewSize()
    {
        if (!HasLivePreview) return;

        _livePreviewStoredWidth = ScaleWidth;
        _livePreviewStoredHeight = ScaleHeight;
        _livePreviewStoredX = ScaleX;
        _livePreviewStoredY = ScaleY;
    }

    /// <summary>
    /// Each remembered value is applied only if present, so with nothing remembered the layer keeps
    /// its bounds. Position is restored only when includePosition is set, which the Custom fit
    /// does.
    /// </summary>
    private void RestoreLivePreviewSize(bool includePosition)
    {
        if (!HasLivePreview) return;

        if (_livePreviewStoredWidth.HasValue)
        {
            ScaleWidth = _livePreviewStoredWidth.Value;
        }

        if (_livePreviewStoredHeight.HasValue)
        {
            ScaleHeight = _livePreviewStoredHeight.Value;
        }

        if (includePosition)
        {
            if (_livePreviewStoredX.HasValue)
            {
                ScaleX = _livePreviewStoredX.Value;
            }

            if (_livePreviewStoredY.HasValue)
            {
                ScaleY = _livePreviewStoredY.Value;
            }
        }
    }

    /// <summary>
    /// Null means nothing remembered yet. StoreLivePreviewSize and the LivePreviewFit setter fill
    /// these fields.
    /// </summary>
    private double? _livePreviewStoredWidth;
    private double? _livePreviewStoredHeight;
    private double? _livePreviewStoredX;
    private double? _livePreviewStoredY;

    /// <summary>
    /// Flattens the layer into a transfer object of design units and ratios; display-pixel X, Y,
    /// Width and Height are not included.
    /// </summary>
    internal AdvancedTemplateLayerDto GetDtoModel()
    {
        // A missing image or video is exported as local id 0 with an empty cloud id.
        var imageLocalId = 0;
        var imageCloudId = string.Empty;
        if (Image is not null)
        {
            imageCloudId = Image.CloudId;
            imageLocalId = Image.LocalId;
        }

        var videoLocalId = 0;
        var videoCloudId = string.Empty;
        if (Video is not null)
        {
            videoCloudId = Video.CloudId;
            videoLocalId = Video.LocalId;
        }

        // Ratios are the last computed values, so they match the bounds only if
        // CalculateCanvasRatios has run since the last geometry change. PhotoId is always 0.
        return new AdvancedTemplateLayerDto
        {
            Id = Id,
            Name = Name,
            OrderId = ZIndex,
            ZIndex = ZIndex,
            PhotoId = 0,
            LayerType = LayerType,
            Angle = Angle,
            CornerRadius = CornerRadius,

            Alignment = SelectedAlignmentType,
            RatioX = _ratioX,
            RatioY = _ratioY,
            RatioWidth = _ratioWidth,
            RatioHeight = _ratioHeight,
            ScaleX = ScaleX,
            ScaleY = ScaleY,
            ScaleWidth = ScaleWidth,
            ScaleHeight = ScaleHeight,
            CustomScale = CustomScale,

            HasSolidColor = HasSolidColor,
            SolidColor = SolidColor,
            HasGradient = HasGradient,
            GradientStartColor = GradientStartColor,
            GradientEndColor = GradientEndColor,
            GradientDirection = GradientDirection,
            ForegroundColor = ForegroundColor,
            TextForegroundColor = TextForegroundColor,

            SelectedFontFamilyType = SelectedFontFamilyType,
            SelectedFontWeightType = SelectedFontWeightType,
            SelectedFontSizeType = SelectedFontSizeType,
            SelectedTextAlignType = SelectedTextAlignType,
            Text = Text,

            SessionButtonsIcon = SessionButtonsIcon,
            ShapeType = ShapeType,
            ImageCloudId = imageCloudId,
            ImageLocalId = imageLocalId,
            VideoCloudId = videoCloudId,
            VideoLocalId = videoLocalId,

            MirrorLivePreview = MirrorLivePreview,
            LivePreviewFit = LivePreviewFit,
            PreserveImageAspectRatio = PreserveImageAspectRatio
        };
    }
}
