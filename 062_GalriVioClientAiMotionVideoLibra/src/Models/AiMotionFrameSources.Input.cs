using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Models;

public static partial class AiMotionFrameSources
{
    /// <summary>
    /// Every frame the motion sends as input, in send order: the resolved middle frames, then the
    /// resolved end frame when there is one. A null DTO gives an empty list.
    /// </summary>
    public static List<AiMotionFrameSource> Input(AiMotionVideoDtoModel? data)
    {
        var frames = Middle(data);
        var end = End(data);
        if (end is not null)
            frames.Add(end);
        return frames;
    }
}
