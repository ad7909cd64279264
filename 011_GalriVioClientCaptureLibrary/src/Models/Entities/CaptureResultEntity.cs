/*
 * Tracks one photo or video capture through local capture, cloud image sync, approval and
 * completion, raising an event at each stage. ProcessStatus is set to LocalCaptureCompleted,
 * ImageSyncCompleted or Completed by the matching Mark methods, and ClearCapture returns it to
 * NotStarted. Upload progress is transient: it is excluded from JSON and changed only through
 * ReportMediaUploadProgress.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.CaptureLibrary.Models.Entities;

public class CaptureResultEntity : CloudSyncableObject, IDbEntityObject
{
    public int ResultMediaLocalId { get; set; }
    public string? ResultMediaCloudId { get; set; }

    /// <summary>
    /// Capture failed without a usable result.
    /// </summary>
    public bool IsError { get; set; }

    /// <summary>
    /// Error message of the failed capture.
    /// </summary>
    public string? ErrorMessage { get; set; }
    public bool CaptureApproved { get; set; } = false;
    public CaptureRequest Request { get; set; }
    public CaptureResultStatus ProcessStatus { get; set; } = CaptureResultStatus.NotStarted;
    public CaptureResultCode ResultCode { get; set; } = CaptureResultCode.None;
    public CaptureDeviceInfo? CapturedDeviceInfo { get; set; }
    public string? Message { get; set; }
    [JsonIgnore]
    public double MediaUploadProgress { get; private set; } = 0;
    [JsonIgnore]
    public bool MediaUploadStarted { get; private set; } = false;
    public event EventHandler ProcessCompleted;
    public event EventHandler LocalCaptureCompleted;
    public event EventHandler ImageSyncCompleted;
    public event EventHandler MediaUploadProgressChanged;
    /// <summary>
    /// Both upload fields are set before the event is raised, so handlers read the new values.
    /// </summary>
    public void ReportMediaUploadProgress(bool started, double progress)
    {
        MediaUploadStarted = started;
        MediaUploadProgress = progress;
        MediaUploadProgressChanged?.Invoke(this, EventArgs.Empty);
    }
    public CaptureResultEntity()
    {
        // Request has no initializer, so on this path it is null and always receives a default
        // image request with a five-second TimeSpan.
        Request ??= new CaptureRequest(
            MediaType.Image,
            TimeSpan.FromSeconds(5));
    }
    public CaptureResultEntity(CaptureRequest request)
    {
        // Any media type other than Video or Image is rejected with a plain Exception.
        if (request.MediaType != MediaType.Video && request.MediaType != MediaType.Image)
        {
            throw new Exception("Capture Photo or Video only!");
        }
        Request = request;
        ProcessStatus = CaptureResultStatus.NotStarted;
    }
    public void MarkAsCompleted(CaptureResultCode resultCode)
    {
        ResultCode = resultCode;
        // Any code other than Success marks the entity as an error, including
        // CaptureResultCode.None.
        IsError = resultCode != CaptureResultCode.Success;
        ProcessStatus = CaptureResultStatus.Completed;
        ProcessCompleted?.Invoke(this, EventArgs.Empty);
    }
    public void MarkAsRecordingCompleted()
    {
        
    }
    internal void MarkAsLocalCaptureCompleted(int mediaLocalId, CaptureResultCode captureResultCode = CaptureResultCode.Success)
    {
        ResultMediaLocalId = mediaLocalId;
        ProcessStatus = CaptureResultStatus.LocalCaptureCompleted;
        ResultCode = captureResultCode;
        LocalCaptureCompleted?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// ImageSyncCompleted fires only once both approval and sync have happened: here if sync has
    /// already finished, otherwise later from MarkAsImageSyncCompleted.
    /// </summary>
    public void ApproveCaptureImage()
    {
        CaptureApproved = true;
        if (ProcessStatus == CaptureResultStatus.ImageSyncCompleted)
        {
            ImageSyncCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
    internal void MarkAsImageSyncCompleted(string mediaCloudId)
    {
        ResultMediaCloudId = mediaCloudId;
        ProcessStatus = CaptureResultStatus.ImageSyncCompleted;
        // Mirrors ApproveCaptureImage: when sync finishes first, the event waits for approval.
        if (CaptureApproved)
        {
            ImageSyncCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// Resets only the media ids and the status; ResultCode, IsError, approval and messages keep
    /// their values.
    /// </summary>
    public void ClearCapture()
    {
        ResultMediaCloudId = null;
        ResultMediaLocalId = 0;
        ProcessStatus = CaptureResultStatus.NotStarted;
    }
    /// <summary>
    /// Leaves out ResultMediaLocalId and the upload progress fields.
    /// </summary>
    internal CaptureResultDtoModel GetDtoModel() => new CaptureResultDtoModel
    {
        CloudId = CloudId,
        Request = Request,
        ResultMediaCloudId = ResultMediaCloudId,
        IsError = IsError,
        ErrorMessage = ErrorMessage,
        CaptureApproved = CaptureApproved,
        ProcessStatus = ProcessStatus,
        ResultCode = ResultCode,
        CapturedDeviceInfo = CapturedDeviceInfo,
        Message = Message
    };
    /// <summary>
    /// Copies the outcome of a CaptureResult, with IsError as the inverse of its Success flag;
    /// status and media ids are not touched.
    /// </summary>
    public void UpdateParameters(Interfaces.CaptureResult captureResult)
    {
        IsError = !captureResult.Success;
        CapturedDeviceInfo = captureResult.DeviceInfo;
        ResultCode = captureResult.ResultCode;
        ErrorMessage = captureResult.ErrorMessage;
    }
}
