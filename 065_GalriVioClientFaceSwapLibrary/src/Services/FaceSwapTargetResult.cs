/*
 * Record bundling a success flag, a result code that defaults to Success, and an optional target
 * entity.
 */
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public record FaceSwapTargetResult(bool Success, FaceSwapResultCode ResultCode = FaceSwapResultCode.Success, FaceSwapTargetLocalEntity? Target = null);
