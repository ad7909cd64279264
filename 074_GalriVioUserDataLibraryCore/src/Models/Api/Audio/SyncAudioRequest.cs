/*
 * Sends an audio DTO as a JSON string: AudioDataJson serializes AudioData when read and
 * deserializes into it when set, while Newtonsoft skips AudioData itself.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Audio;

public class SyncAudioRequest
{
    public string AudioDataJson
    {
        get => JsonConvert.SerializeObject(AudioData);
        set => AudioData = JsonConvert.DeserializeObject<AudioDtoModel>(value);
    }

        //we use AudioDataJson
    [JsonIgnore]
    public AudioDtoModel AudioData { get; set; }
}
