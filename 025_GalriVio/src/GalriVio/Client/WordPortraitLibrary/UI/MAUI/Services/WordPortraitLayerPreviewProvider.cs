/*
 * Connects the WordPortrait layer type to the layer preview system, where the gallery shows stored
 * results and the run action performs a single word trial. GetGallery, GetAction,
 * SelectGalleryItem and CreateDefaultSettingsJson return null for any other layer type, using a
 * case-insensitive check. SelectGalleryItem traces a chosen result back to its input image and,
 * when that result stored words, returns a callback that writes those words back into the layer
 * settings. RunAsync reads words and settings from the layer's JSON, waits until the input image
 * is ready in the cloud, fills a new result entity through the result service and turns its result
 * code into a success or a failure.
 */
using System.Diagnostics;
using System.Threading;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.Client.WordPortraitLibrary.Services;
using GalriVio.Client.WordPortraitLibrary.UI.MAUI.Localization;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI.Services;

/// <summary>
/// WordPortrait katmanının önizleme sağlayıcısı: galeri = üretim
/// sonuçları, çalıştır = bir kelime denemesi.
/// </summary>
public sealed class WordPortraitLayerPreviewProvider : ILayerPreviewProvider
{
	/// <summary>
	/// This is the one layer type exposed through LayerTypes, and IsOwn compares against the same
	/// name ignoring case.
	/// </summary>
	private static readonly string[] Types = { "WordPortrait" };

	/// <summary>
	/// A single action instance is shared by every call. Its labels are resolved from the
	/// WordPortrait resource set, and it stays visible after gallery, upload, camera and run.
	/// </summary>
	private static readonly LayerPreviewAction RunAction = new()
	{
		LabelKey = "RunWordPortrait",
		LabelResource = WordPortraitResource.Set,
		LoadingKey = "CreatingWordPortrait",
		LoadingResource = WordPortraitResource.Set,
		VisibleAfterGallery = true,
		VisibleAfterUpload = true,
		VisibleAfterCamera = true,
		VisibleAfterRun = true
	};

	private readonly WordPortraitResultService _service;
	private readonly ImageProcessorLocalService _images;

	public WordPortraitLayerPreviewProvider(
		WordPortraitResultService service,
		ImageProcessorLocalService images)
	{
		_service = service;
		_images = images;
	}

	public IReadOnlyCollection<string> LayerTypes => Types;

	public LayerPreviewAction? UtilityAction => null;

	public System.Collections.ObjectModel.ObservableCollection<IGalleryItemBase>? GetGallery(string layerType)
		=> IsOwn(layerType) ? _service.AllWordPortraitResults : null;

	public LayerPreviewAction? GetAction(string layerType) => IsOwn(layerType) ? RunAction : null;

	public LayerPreviewSelection? SelectGalleryItem(string layerType, IGalleryItemBase item)
	{
		if (!IsOwn(layerType) || item is not WordPortraitLibraryViewModel model)
			return null;

		// A value of -1 or less means the input image could not be found. ActionVisible then
		// becomes false, so a rerun is not offered without an input.
		var inputLocalId = ResolveInputLocalId(model.Entity);
		if (inputLocalId <= 0)
		{
			Trace.WriteLine($"[WORDPORTRAIT] galeri secimi: girdi gorseli cozulemedi " +
				$"(resultLocalId={model.Entity.LocalId} inputMediaLocalId={model.Entity.InputMediaLocalId} " +
				$"inputImageCloudId={model.Entity.Request?.InputImageCloudId ?? "<null>"})");
		}

		// This is null when the result has no request or parameters, and no settings callback is
		// returned in that case.
		var previousWords = model.Entity.Request?.InputParameters?.Words;

		return new LayerPreviewSelection
		{
			MediaLocalId = item.MediaLocalId,
			FileType = item.FileType,
			InputMediaLocalId = inputLocalId,
			ActionVisible = inputLocalId > 0,
			UpdateSettingsJson = previousWords is { Count: > 0 }
				// Yeniden gönderim: seçilen sonucun kaydedilmiş kelimeleri
				// katman ayarlarına geri yazılır.
				? json =>
				{
					// Keeps the layer's other settings and replaces only the words text, so a
					// saved list of "sun" and "sea" becomes "sun, sea".
					var settings = WordPortraitLayerSettingsJson.Deserialize(json);
					return WordPortraitLayerSettingsJson.Serialize(settings, string.Join(", ", previousWords));
				}
				: null
		};
	}

	public async Task<LayerPreviewResult> RunAsync(LayerPreviewRequest request, CancellationToken cancellationToken = default)
	{
		var json = request.Layer.GetSetting("LayerSettingsJson");
		var words = WordPortraitWords.Split(
			WordPortraitLayerSettingsJson.DeserializeWordsText(json));
		// An empty word list fails with a localized message before any image lookup or server work
		// happens.
		if (words.Count == 0)
			return LayerPreviewResult.Fail(Text("WordPortraitWordsRequired"));

		// Sunucu girdi görselini bulut kimliğiyle aradığı için önce görselin
		// buluta hazır olması beklenir.
		var image = _images.GetByLocalId(request.InputImageLocalId)?.ResponseObject;
		if (image == null)
			return LayerPreviewResult.Fail("Image not found.");
		// This wait comes before the request is built, because the server looks up the input by
		// its cloud id.
		await LayerPreviewRunner.WhenCloudReadyAsync(image, cancellationToken).ConfigureAwait(false);

		var settings = WordPortraitLayerSettingsJson.Deserialize(json);

		// Sunucuda bulunmayan fontlar öntanımlıya düşürülür.
		settings.FontName = WordPortraitWords.EnsureKnownFont(settings.FontName);

		// The entity gets its request and input image before RunResult starts. RunResult receives
		// the callback that LayerPreviewRunner passes in.
		var entity = _service.GenerateResult(-1);
		_service.SetRequest(entity, new WordPortraitGenerateRunRequest
		{
			Data = new WordPortraitModel { Type = WordPortraitModelType.TextOrToken },
			InputParameters = settings.ToParameters(words)
		});
		_service.SetInputImage(entity, image);
		var result = await LayerPreviewRunner.RunAsync<WordPortraitGenerateResultLocalEntity>(
			cb => _service.RunResult(entity, cb),
			cancellationToken).ConfigureAwait(false);

		if (result.ResultCode == WordPortraitResultCode.Success)
			return LayerPreviewResult.Ok(result.ResultMediaLocalId);

		// Deneme başarısız olunca sebep loglanır.
		var minted = result.ResultCode != WordPortraitResultCode.None;
		Trace.WriteLine($"[WORDPORTRAIT] deneme BASARISIZ: localId={result.LocalId} " +
			$"resultCode={result.ResultCode} (set edildi mi={minted}) mesaj='{result.Message}'");
		var fail = Text("WordPortraitFailed");
		return LayerPreviewResult.Fail(minted ? $"{fail} ({result.ResultCode})" : fail);
	}

	/// <summary>
	/// The default JSON pairs CreateDefault's settings with the localized default test words.
	/// </summary>
	public string? CreateDefaultSettingsJson(string layerType)
		=> IsOwn(layerType)
			? WordPortraitLayerSettingsJson.Serialize(
				WordPortraitLayerSettingsJson.CreateDefault(),
				Text("WordPortraitTestWordsDefault"))
			: null;

	/// <summary>
	/// Sonucun girdi görselinin yerel kimliği: önce kayıtlı yerel kimlik,
	/// yoksa bulut kimliğiyle aranır; bulunamazsa -1.
	/// </summary>
	private int ResolveInputLocalId(WordPortraitGenerateResultLocalEntity? entity)
	{
		if (entity == null)
			return -1;

		// A stored local id is used first, and the cloud id lookup runs only when that id is zero
		// or less.
		if (entity.InputMediaLocalId > 0)
			return entity.InputMediaLocalId;

		var cloudId = entity.Request?.InputImageCloudId;
		if (string.IsNullOrEmpty(cloudId))
			return -1;

		var input = _images.GetByCloudId(cloudId);
		// The lookup must report success and carry an object. Otherwise -1 signals that no input
		// was found.
		return input is { Success: true, ResponseObject: not null }
			? input.ResponseObject.LocalId
			: -1;
	}

	private static string Text(string key) =>
		LocalizationService.GetValue(key, WordPortraitResource.Set);

	private static bool IsOwn(string layerType) =>
		string.Equals(layerType, "WordPortrait", StringComparison.OrdinalIgnoreCase);
}
