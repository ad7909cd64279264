/*
 * Holds the shared persisted state of a transformer job: request, status, credits, result media
 * and timestamps. It is stored through IDbEntityObject and exposed through IMediaTransformerJob.
 * SetRequest and SetInputImage may be called in either order, because each keeps the input cloud
 * id the other set. SetAsReadyToStart then checks that both steps were done, and MarkAsCompleted
 * ends the job and raises ProcessCompleted. Completed, Started and WaitingForInputUpload are all
 * derived from ProcessStatus. Subclasses supply the success test and the mapping to and from their
 * DTO.
 */
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;

public abstract class MediaTransformerResultEntityBase<TResultDtoModel, TGenerateRunRequest,TProcessResultCode,TInput,TDataDtoModel> : ProcessResult, IDbEntityObject, IMediaTransformerJob
 where TGenerateRunRequest : MediaTransformerGenerateRunRequestBase<TInput, TDataDtoModel>, new()
{
	[JsonIgnore]
	public abstract bool IsSuccess {  get; }
    public abstract TResultDtoModel GetDtoModel();
    public abstract void SetParameters(TResultDtoModel dtoModel);

    public override event EventHandler? ProcessCompleted;

    public override event EventHandler? ProcessStarted;

	public event EventHandler? CloudSyncCompleted;

	[JsonIgnore]
    public override bool Completed => ProcessStatus == ProcessLocalResultStatus.Completed;

    [JsonIgnore]
    public override bool Started => ProcessStatus>= ProcessLocalResultStatus.ProcessStarted;

	[JsonIgnore]
	public override bool WaitingForInputUpload => ProcessStatus == ProcessLocalResultStatus.RequestSet || InputUploading;

	public TProcessResultCode? ResultCode { get; set; } 
    
    [JsonIgnore]
    public string ResultCodeName =>$"{ResultCode}";

    [JsonIgnore]
    public bool HasInput => !string.IsNullOrEmpty(Request?.InputImageCloudId);

    /// <summary>Set by the session when this job is chained after another; runtime only.</summary>
    [JsonIgnore]
    public IMediaTransformerJob? UpstreamJob { get; set; }

    public TGenerateRunRequest? Request { get; set; }

    public ProcessLocalResultStatus ProcessStatus { get; set; }
    public string? Message { get; set; }
    public float CreditsConsumed { get; set; }

    #region Database Properties

    public string ResultMediaCloudId { get; set; }
	public int InputMediaLocalId { get; set; }
    public int CaptureResultLocalId { get; set; }


    public int LocalId { get; set; }

    public DateTime GeneratedTime {  get; set; }
    public DateTime LastResultCheckTime {  get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }


    #endregion
    


	/// <summary>
	/// Represents the progress of the generation process based on the estimated generation time.
	/// </summary>
	public override double Progress
    {
		get
		{
			if (ProcessStatus == ProcessLocalResultStatus.Completed)
			{
				return 1;
			}
		    // Without request data, no progress can be estimated.
		    if (Request == null || Request.Data == null)
		    {
		    	return 0;
		    }
		    // Time elapsed since ProcessRunTime divided by the estimate, capped at 0.99 so that
		    // only completion reports 1. For example, 30 s into a 60 s estimate gives 0.5, and 90
		    // s gives 0.99.
		    return Math.Min((DateTime.UtcNow - ProcessRunTime).TotalSeconds / Request.EstimatedGenerationTimeSeconds, 0.99);
		}
    }

    [JsonIgnore]
    public override double EstimatedGenerationTimeSeconds
    {
        get
        {
            return Request?.EstimatedGenerationTimeSeconds ?? 0;
        }
    }

    public void InvokeCloudSyncCompleted()
	{
		CloudSyncCompleted?.Invoke(this, EventArgs.Empty);
	}

    /// <summary>
    /// Defaults to construction time in UTC; Progress measures from this value unless it is set
    /// later.
    /// </summary>
    public DateTime ProcessRunTime { get; set; } = DateTime.UtcNow;

    public int ResultMediaLocalId { get; set; } = -1;

    public MediaType ResultMediaType { get; set; } = MediaType.Image;

    [Obsolete]
    public string? ResultImageCloudId { get; set; } = null;

    protected MediaTransformerResultEntityBase() { }


    public void SetRequest(TGenerateRunRequest request)
    {
        if(Request!=null)
        {
            // Carries over an input cloud id that an earlier SetInputImage stored on a placeholder
            // request, so that id is not lost.
            request.InputImageCloudId = Request.InputImageCloudId;
        }
        Request = request;
        // Setting a request always moves the status back to RequestSet, even from a later status,
        // and takes the new request's required credits.
        ProcessStatus = ProcessLocalResultStatus.RequestSet;
        CreditsConsumed = Request?.RequiredCredits??0;
    }

    public void SetInputImage(string cloudId)
    {
        // Creates an empty request so the input id can be stored before SetRequest, which later
        // copies it across.
        if (Request == null)
            Request = new TGenerateRunRequest();

        Request.InputImageCloudId = cloudId;
    }

    public void SetAsReadyToStart()
    {
        // Refuses to move to ReadyToStart until both a request and an input cloud id exist.
        if (Request==null)
        {

            throw new ArgumentNullException("Call SetRequest method first");
        }
        if (string.IsNullOrEmpty(Request.InputImageCloudId))
        {
            throw new ArgumentNullException("Call SetInputImage method first");
        }
        ProcessStatus = ProcessLocalResultStatus.ReadyToStart;
    }

    public override void MarkAsCompleted()
    {
        // The status is set before the event is raised, so handlers already see Completed as true
        // and Progress as 1.
        ProcessStatus = ProcessLocalResultStatus.Completed;
        ProcessCompleted?.Invoke(this, EventArgs.Empty);
    }

	public void InvokeStarted()
	{
		ProcessStarted?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// The explicit interface member forwards to the base class's ReportInputUpload.
	/// </summary>
	void IMediaTransformerJob.ReportInputUpload(bool uploading, bool started, double progress) =>
		base.ReportInputUpload(uploading, started, progress);
}
