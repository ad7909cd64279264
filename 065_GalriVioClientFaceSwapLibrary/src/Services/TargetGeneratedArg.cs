/*
 * Two event-argument records: one pairs an image with the result code of a failed target
 * generation, the other pairs it with its generated target.
 */
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.FaceSwapLibrary.Core.Enums;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public record TargetGenerationFailedArg(
    ImageLocalEntity Image,
    FaceSwapResultCode ResultCode);

public record TargetGeneratedArg(
    ImageLocalEntity Image,
    FaceSwapTargetLocalEntity Target);
