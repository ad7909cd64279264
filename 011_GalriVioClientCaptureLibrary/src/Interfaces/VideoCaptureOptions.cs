using System;

namespace GalriVio.Client.CaptureLibrary.Interfaces;


/// <param name="MaxDuration">Maksimum video süresi.</param>
public sealed record VideoCaptureOptions(TimeSpan? MaxDuration = null);
