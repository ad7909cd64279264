/*
 * Wraps the outcome of an audio generation call in the shared response type, optionally carrying
 * the produced audio DTO.
 */
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System;

namespace GalriVio.Client.AudioProcessorLibrary.Models;


/// <summary>
/// 音频生成结果
/// </summary>
public class GenerateAudioResult : BasicResponse
{
    public GenerateAudioResult()
    {
    }

    public GenerateAudioResult(bool success)
        : base(success)
    {
    }

    public GenerateAudioResult(bool success, AudioDtoModel audioData)
        : base(success)
    {
        // A null DTO throws ArgumentNullException, so a result built this way starts with data,
        // while the other constructors leave AudioData null.
        AudioData = audioData ?? throw new ArgumentNullException(nameof(audioData));
    }

    /// <summary>
    /// 生成的音频数据
    /// </summary>
    public AudioDtoModel AudioData { get; set; }
}
