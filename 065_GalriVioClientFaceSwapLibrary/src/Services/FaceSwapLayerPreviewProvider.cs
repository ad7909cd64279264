using System.Collections.ObjectModel;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.FaceSwapLibrary.Services;

/// <summary>
/// FaceSwap's <see cref="ILayerPreviewProvider"/>. Owns the <c>"FaceSwap"</c> layer type and surfaces
/// FaceSwap's target pool as the layer gallery for the layer-edit custom preview slot.
/// </summary>
public sealed class FaceSwapLayerPreviewProvider : ILayerPreviewProvider
{
  /// <summary>Layer types this provider handles — FaceSwap's own layer type string.</summary>
  private static readonly string[] Types = ["FaceSwap"];

  /// <summary>
  /// GetGallery returns this pool's AllTargets for "FaceSwap", matched case-insensitively, so
  /// "faceswap" also resolves. Every other member returns null or a failed result whatever the
  /// input, so this pool is the provider's only live output.
  /// </summary>
  private readonly FaceSwapTargetService _targets;

  /// <summary>Creates the provider over FaceSwap's target pool.</summary>
  public FaceSwapLayerPreviewProvider(FaceSwapTargetService targets)
  {
    _targets = targets;
  }

  /// <inheritdoc />
  public IReadOnlyCollection<string> LayerTypes => Types;

  /// <inheritdoc />
  /// <remarks>
  /// FaceSwap has no utility preview action.
  /// </remarks>
  public LayerPreviewAction? UtilityAction => null;

  /// <inheritdoc />
  /// <remarks>
  /// Returns FaceSwap's target pool for <c>"FaceSwap"</c>; <c>null</c> for any layer type not owned
  /// here.
  /// </remarks>
  public ObservableCollection<IGalleryItemBase>? GetGallery(string layerType)
    => string.Equals(layerType, Types[0], StringComparison.OrdinalIgnoreCase)
      ? _targets.AllTargets
      : null;

  /// <inheritdoc />
  /// <remarks>FaceSwap exposes no Action preview button.</remarks>
  public LayerPreviewAction? GetAction(string layerType) => null;

  /// <inheritdoc />
  public LayerPreviewSelection? SelectGalleryItem(string layerType, IGalleryItemBase item) => null;

  /// <inheritdoc />
  public Task<LayerPreviewResult> RunAsync(LayerPreviewRequest request, CancellationToken cancellationToken = default)
    => Task.FromResult(LayerPreviewResult.Fail());

  /// <inheritdoc />
  public string? CreateDefaultSettingsJson(string layerType) => null;
}
