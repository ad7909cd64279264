// Part of the API stand-in (ApiStandIn.cs): the AI jobs (AI effect, face swap, background remover, AI
// motion video, video to AI video, word portrait). No model runs here: a job is complete at once, with
// the input media as its result, so the client's generate, poll, import path runs end to end. A job that
// makes a video of a photo (AI motion video) gives the input picture as a still clip of the length asked,
// encoded by the ffmpeg on the PATH.
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace ApiServer;

internal static class JobEndpoints
{
    /// <summary>
    /// Each job family: its path prefix, its library's success and not-found codes, the field the poll
    /// answer carries the result in, and how the result names its media.
    /// </summary>
    private sealed record Job(string Prefix, int Ok, int NotFound, string PollField, Action<JsonObject, string> SetResult, bool PhotoToVideo = false);

    private const int ImageMediaType = 1;

    private static readonly Job[] Jobs =
    [
        new("aieffect", Ok: 1, NotFound: 11, "aiEffectResult", (r, media) => r["resultImagesCloudIds"] = new JsonArray(media)),
        new("faceswap", Ok: 0, NotFound: 32, "faceSwapResult", (r, media) => { r["resultImageCloudId"] = media; r["faceSwapCount"] = 1; }),
        new("backgroundremover", Ok: 19, NotFound: 27, "backgroundRemoverResult", (r, media) => { r["resultMediaCloudId"] = media; r["resultMediaType"] = ImageMediaType; }),
        new("aimotionvideo", Ok: 19, NotFound: 31, "aiMotionVideoResult", (r, media) => r["resultVideoCloudId"] = media, PhotoToVideo: true),
        new("videotoaivideo", Ok: 19, NotFound: 31, "videoToAiVideoResult", (r, media) => r["resultVideoCloudId"] = media),
        new("wordportrait", Ok: 1, NotFound: 6, "wordPortraitResult", (r, media) => { r["resultMediaCloudId"] = media; r["resultMediaType"] = ImageMediaType; }),
    ];

    public static void Map(Routes r, Store store)
    {
        foreach (var job in Jobs)
        {
            string kind = "job-" + job.Prefix;
            r.Add($"{job.Prefix}/generateresult", c =>
            {
                // The input: the video for video to AI video, else the image; it must be the user's.
                string? input = (string?)c.Body["inputVideoCloudId"] is { Length: > 0 } video ? video : (string?)c.Body["inputImageCloudId"];
                if (MediaEndpoints.Dto(store, c.User, input) is null)
                    return Answer.Fail(404, job.NotFound, "The input media is not on the server.");
                if (job.PhotoToVideo)
                    input = ClipOf(store, c, input!, (int?)c.Body["resolvedDurationSeconds"] is int s and > 0 ? s : 5);
                var result = new JsonObject
                {
                    ["cloudId"] = Store.NewId(),
                    ["request"] = c.Body.DeepClone(),
                    ["completed"] = true,
                    ["success"] = true,
                    ["creditsConsumed"] = 0,
                    ["message"] = "",
                    ["resultCode"] = job.Ok,
                };
                job.SetResult(result, input!);
                store.Put(c.User, kind, (string)result["cloudId"]!, result);
                return Answer.Ok(job.Ok, new JsonObject { ["generateResult"] = result.DeepClone() });
            });
            r.Add($"{job.Prefix}/getresult", c => store.Get(c.User, kind, (string?)c.Body["resultEntityCloudId"]) is JsonObject result
                ? Answer.Ok(job.Ok, new JsonObject { [job.PollField] = result })
                : Answer.Fail(404, job.NotFound, "Result not found."));
        }
    }

    /// <summary>The user's picture as an H.264 clip of <paramref name="seconds"/>, kept as a new video; its cloud id.</summary>
    private static string ClipOf(Store store, Call c, string pictureCloudId, int seconds)
    {
        string clip = Path.Combine(Path.GetTempPath(), "api-stand-in-" + Store.NewId() + ".mp4");
        var start = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
        foreach (string argument in new[]
        {
            "-v", "error", "-y", "-loop", "1", "-i", Path.Combine(store.MediaFolder, pictureCloudId), "-t", seconds.ToString(),
            "-r", "15", "-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2", "-c:v", "libx264", "-pix_fmt", "yuv420p", "-movflags", "+faststart", clip,
        })
            start.ArgumentList.Add(argument);
        using (var ffmpeg = Process.Start(start)!)
        {
            string errors = ffmpeg.StandardError.ReadToEnd();
            ffmpeg.WaitForExit();
            if (ffmpeg.ExitCode != 0) throw new InvalidOperationException("ffmpeg could not make the clip: " + errors);
        }
        var dto = MediaEndpoints.Keep(store, c.User, "video", clip, new JsonObject { ["originalFileName"] = "motion.mp4", ["fileExtension"] = ".mp4" }, c.BaseUrl);
        File.Delete(clip);
        return (string)dto["cloudId"]!;
    }
}
