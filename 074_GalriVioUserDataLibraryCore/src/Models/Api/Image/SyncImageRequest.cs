/*
 * Sends image metadata as a JSON string. ImageDataJson serializes and deserializes ImageData on
 * each access, and ImageData itself is JsonIgnore'd.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Image;

/// <summary>
/// Image metadata update.
/// </summary>
public class SyncImageRequest
{
    public string ImageDataJson
    {
        get { return JsonConvert.SerializeObject(ImageData); }
        // A null ImageData reads back as the text "null", and setting "null" yields null.
        // Malformed JSON throws from Newtonsoft.
        set { ImageData = JsonConvert.DeserializeObject<ImageDtoModel>(value); }
    }

    [JsonIgnore] public ImageDtoModel? ImageData { get; set; }
}
