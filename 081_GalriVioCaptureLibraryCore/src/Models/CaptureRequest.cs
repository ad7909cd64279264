/*
 * Describes what to capture and for how long.
 */
using System;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models;

public class CaptureRequest
{
    public MediaType MediaType { get; set; }
    public TimeSpan Duration { get; set; }

    public CaptureRequest()
    {
    }

    /// <summary>
    /// Null duration becomes 5 s; under 1 s is raised to 1 s, so 0.5 s gives 1 s. The parameterless
    /// constructor leaves zero.
    /// </summary>
    public CaptureRequest(MediaType mediaType, TimeSpan? duration = null)
    {
        MediaType = mediaType;
        Duration = duration ?? TimeSpan.FromSeconds(5);
        if (Duration.TotalSeconds < 1)
            Duration = TimeSpan.FromSeconds(1);
    }
}
