/*
 * Immutable value holders for session jobs. A request pairs a session layer with a capture local
 * id, plus an optional format and requesting step. The input carries media ids and an
 * upstream-step flag. Render options hold preview and original flags, and the outcome holds a kind
 * with an optional result code name and message. Each class sets its properties only in its
 * constructor, so instances cannot change after creation.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Models.Session
{
	
	public sealed class SessionJobRequest
	{
		public SessionJobRequest(
			ISessionLayer layer,
			int captureLocalId,
			string? sessionFormat = null,
			string? requestedByStep = null)
		{
			Layer = layer;
			CaptureLocalId = captureLocalId;
			SessionFormat = sessionFormat;
			RequestedByStep = requestedByStep;
		}


		public ISessionLayer Layer { get; }


		public int CaptureLocalId { get; }


		public string? SessionFormat { get; }


		public string? RequestedByStep { get; }
	}



	public sealed class SessionJobInput
	{
		/// <summary>
		/// The mediaLocalId parameter fills CaptureMediaLocalId, and fromUpstreamStep defaults to
		/// false.
		/// </summary>
		public SessionJobInput(int mediaLocalId, string? mediaCloudId, bool fromUpstreamStep = false)
		{
			CaptureMediaLocalId = mediaLocalId;
			CaptureMediaCloudId = mediaCloudId;
			FromUpstreamStep = fromUpstreamStep;
		}


		public int CaptureMediaLocalId { get; }


		public string? CaptureMediaCloudId { get; }


		public bool FromUpstreamStep { get; }
	}



	public sealed class SessionRenderOptions
	{
		public SessionRenderOptions(bool previewRender, bool forceOriginal)
		{
			PreviewRender = previewRender;
			ForceOriginal = forceOriginal;
		}


		public bool PreviewRender { get; }


		public bool ForceOriginal { get; }
	}



	public sealed class SessionJobOutcome
	{
		public SessionJobOutcome(
			SessionJobOutcomeKind kind,
			string? resultCodeName = null,
			string? message = null)
		{
			Kind = kind;
			ResultCodeName = resultCodeName;
			Message = message;
		}


		public SessionJobOutcomeKind Kind { get; }


		public string? ResultCodeName { get; }


		public string? Message { get; }
	}
}
