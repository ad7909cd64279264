/*
 * Wraps the outcome of an audio import in the shared response type, optionally carrying the stored
 * entity.
 */
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Models;
using System;

namespace GalriVio.Client.AudioProcessorLibrary.Models;

/// <summary>
/// 音频导入结果
/// </summary>
public class ImportAudioResult : BasicResponse
{
    public ImportAudioResult()
    {
    }

    public ImportAudioResult(bool success) 
        : base(success)
    {
    }

    public ImportAudioResult(bool success, AudioLocalEntity image) 
        : base(success)
    {
        // A null entity is rejected with ArgumentNullException, while the other constructors leave
        // Audio null.
        Audio = image ?? throw new ArgumentNullException(nameof(image));
    }

    public AudioLocalEntity Audio { get; set; }
}
