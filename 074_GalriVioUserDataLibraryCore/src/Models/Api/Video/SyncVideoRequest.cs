/*
 * Sends video metadata as a JSON string. VideoDataJson serializes or deserializes VideoData on
 * each access, and VideoData is JsonIgnore'd.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Video;

public class SyncVideoRequest
{
    public string VideoDataJson
    {
        get { return JsonConvert.SerializeObject(VideoData); }
        set { VideoData = JsonConvert.DeserializeObject<VideoDtoModel>(value); }
    }

    [JsonIgnore] public VideoDtoModel? VideoData { get; set; }
}
