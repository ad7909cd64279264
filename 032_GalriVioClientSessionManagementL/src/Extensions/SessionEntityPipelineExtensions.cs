/*
 * Copies template and capture identifiers onto a session result entity as the capture pipeline
 * proceeds. Each setter writes only its own fields, so the template setters can run in any order.
 */
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;

namespace GalriVio.Client.SessionManagementLibrary.Extensions;

/// <summary>
/// Entity-typed extensions for SessionResultEntity building during the capture pipeline.
/// </summary>
public static class SessionEntityPipelineExtensions
{
	public static void SetTemplate(this SessionResultEntity session, TemplateLocalEntity template)
	{
		session.SelectedTemplateLocalId = template.LocalId;
		session.SelectedTemplateCloudId = template.CloudId;
		// Only the main template sets the requested capture count; the GIF and video print setters
		// leave it unchanged.
		session.RequestedCaptureCount = template.RequestedCaptureCount;
	}

	public static void SetGifTemplate(this SessionResultEntity session, TemplateLocalEntity template)
	{
		session.SelectedGifTemplateLocalId = template.LocalId;
		session.SelectedGifTemplateCloudId = template.CloudId;
	}

	public static void SetVideoPrintTemplate(this SessionResultEntity session, TemplateLocalEntity template)
	{
		session.SelectedVideoPrintTemplateLocalId = template.LocalId;
		session.SelectedVideoPrintTemplateCloudId = template.CloudId;
	}

	public static void SetCaptureResults(this SessionResultEntity session, List<CaptureResultEntity> captureResults)
	{
		// Both lists follow the order of captureResults, so index i in each refers to the same
		// capture.
		session.CaptureResultLocalIds = captureResults.Select(x => x.LocalId).ToList();
		session.CaptureResultCloudIds = captureResults.Select(x => x.CloudId).ToList();
	}
}
