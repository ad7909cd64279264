using System.Diagnostics;
using System.Net;
using GalriVio.Client.ApiClientLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api.Image;
using GalriVio.UserDataLibrary.Core.Models.Api.Upload;

namespace GalriVio.Client.ImageProcessorLibrary.Services;

public partial class ImageCloudSyncService
{
    /// <summary>
    /// Uploads the image and its variants through the chunked-upload endpoints: start declares the
    /// main file and one digest per variant on disk, and the server returns an upload slot for the
    /// main file and for each variant it does not hold yet; the chunks of every slot are sent,
    /// then complete. Returns the server's answer with the cloud image; null when the upload was
    /// put back for a later try, failed for good, or the tenant changed meanwhile.
    /// </summary>
    private async Task<SyncImageResponse?> UploadChunkedAsync(ImageLocalEntity currentImageEntity, long epoch)
    {
        var uploadWatch = Stopwatch.StartNew();

        // After the server answered that it has no chunked endpoints, uploads wait out the
        // recheck interval.
        if (DateTime.UtcNow < _chunkedUnavailableUntilUtc)
        {
            RetryUploadLater(currentImageEntity, "chunked upload unavailable", uploadWatch.ElapsedMilliseconds);
            return null;
        }

        var cancellationToken = TransferCancellationToken;

        // The main file and every variant file still on disk, each with its hash and size.
        var (mainHash, mainSize) = FileHelper.GetSHA256HashFromFile(currentImageEntity.LocalPath!);
        var variantsOnDisk = new List<ImageLocalVariant>();
        var variantDigests = new List<UploadFileDigest>();
        foreach (var variant in currentImageEntity.Variants)
        {
            if (!FileHelper.Exists(variant.LocalPath))
                continue;

            var (hash, size) = FileHelper.GetSHA256HashFromFile(variant.LocalPath);
            variantsOnDisk.Add(variant);
            variantDigests.Add(new UploadFileDigest { Sha256Hash = hash, FileSizeBytes = size });
        }

        var start = await ApiClientService.SendPostRequestWithOutcomeAsync<ImageUploadStartRequest, ImageUploadStartResponse>(
            UserDataEndpoints.ImageUploadStart,
            new ImageUploadStartRequest
            {
                ImageData = currentImageEntity.GetDtoModel(),
                UploadSha256Hash = mainHash,
                UploadFileSizeBytes = mainSize,
                Variants = variantDigests,
            },
            60,
            null,
            cancellationToken);

        if (TenantChangedSince(epoch, "upload-start-image", currentImageEntity.LocalId))
            return null;

        var startResponse = start.Response;
        if (!startResponse.Success)
        {
            if (startResponse.StatusCode == HttpStatusCode.NotFound && start.ReachedServer)
            {
                _chunkedUnavailableUntilUtc = DateTime.UtcNow + ChunkedRecheckInterval;
                RetryUploadLater(currentImageEntity, "start: chunked endpoint not found", uploadWatch.ElapsedMilliseconds);
                return null;
            }

            if (Unreachable(start.FailureKind))
            {
                RetryUploadLater(currentImageEntity, $"start {start.FailureKind} {startResponse.Message}", uploadWatch.ElapsedMilliseconds);
                return null;
            }

            FailUploadPermanently(currentImageEntity, $"start {(int)startResponse.StatusCode} {startResponse.ResultCode}: {startResponse.Message}");
            return null;
        }

        // No upload id: the server already had this file. Its cloud image is read through the
        // existence check.
        if (string.IsNullOrEmpty(startResponse.UploadId))
        {
            var check = await CheckRemoteImageExist(currentImageEntity);
            if (TenantChangedSince(epoch, "upload-check-image", currentImageEntity.LocalId))
                return null;

            if (check.Success && check.IsExist && check.Image != null)
            {
                MediaDiag($"[IMGCHUNK] dedup localId={currentImageEntity.LocalId} cloudId={check.Image.CloudId}");
                return new SyncImageResponse(check.ResultCode, true) { Image = check.Image };
            }

            RetryUploadLater(currentImageEntity, "start: no upload id and no cloud image", uploadWatch.ElapsedMilliseconds);
            return null;
        }

        // The main file first, then each variant slot; a variant slot without an upload id is
        // already held by the server.
        var uploads = new List<(string path, string uploadId, int chunkSizeBytes, int chunkCount)>
        {
            (currentImageEntity.LocalPath!, startResponse.UploadId, startResponse.ChunkSizeBytes, startResponse.ChunkCount)
        };
        foreach (var slot in startResponse.VariantUploads)
        {
            if (string.IsNullOrEmpty(slot.UploadId) || slot.VariantIndex < 0 || slot.VariantIndex >= variantsOnDisk.Count)
                continue;

            uploads.Add((variantsOnDisk[slot.VariantIndex].LocalPath!, slot.UploadId, slot.ChunkSizeBytes, slot.ChunkCount));
        }

        foreach (var (path, uploadId, chunkSizeBytes, chunkCount) in uploads)
        {
            var chunks = await ApiClientService.SendChunksAsync<UploadChunkResponse>(
                UserDataEndpoints.UploadChunk,
                () => FileHelper.OpenRead(path),
                chunkSizeBytes,
                chunkCount,
                (index, bytes) => new UploadChunkRequest { UploadId = uploadId, ChunkIndex = index, Data = bytes },
                null,
                GenerateProgress(currentImageEntity),
                120,
                cancellationToken);

            if (TenantChangedSince(epoch, "upload-chunk-image", currentImageEntity.LocalId))
                return null;

            if (!chunks.Completed)
            {
                if (chunks.FailureKind == FailureKind.Cancelled)
                    throw new OperationCanceledException(cancellationToken);

                if (Unreachable(chunks.FailureKind))
                {
                    RetryUploadLater(currentImageEntity, $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}", uploadWatch.ElapsedMilliseconds);
                    return null;
                }

                FailUploadPermanently(currentImageEntity, $"chunk {chunks.FailedChunkIndex} {chunks.FailureKind}: {chunks.LastResponse?.Message}");
                return null;
            }
        }

        var complete = await ApiClientService.SendPostRequestWithOutcomeAsync<UploadIdRequest, SyncImageResponse>(
            UserDataEndpoints.ImageUploadComplete,
            new UploadIdRequest { UploadId = startResponse.UploadId },
            120,
            null,
            cancellationToken);

        if (TenantChangedSince(epoch, "upload-complete-image", currentImageEntity.LocalId))
            return null;

        var completeResponse = complete.Response;
        if (!completeResponse.Success || completeResponse.Image == null)
        {
            // An expired or incomplete upload starts over on the next try.
            if (Unreachable(complete.FailureKind)
                || completeResponse.ResultCode is UserDataResultCode.UploadNotFound or UserDataResultCode.UploadIncomplete)
            {
                RetryUploadLater(currentImageEntity, $"complete {complete.FailureKind} {completeResponse.ResultCode} {completeResponse.Message}", uploadWatch.ElapsedMilliseconds);
                return null;
            }

            FailUploadPermanently(currentImageEntity, $"complete {(int)completeResponse.StatusCode} {completeResponse.ResultCode}: {completeResponse.Message}");
            return null;
        }

        return completeResponse;
    }
}
