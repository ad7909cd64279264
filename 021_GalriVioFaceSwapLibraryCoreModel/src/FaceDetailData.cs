/*
 * Detected-face description for one face: its box, age range, attributes with confidence scores,
 * emotions, pose, image quality and eye direction. The small classes below hold its parts.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models
{
    public class FaceDetailData
    {
        public BoundingBox BoundingBox { get; set; }
        public AgeRange AgeRange { get; set; }
        public AttributeWithConfidence Smile { get; set; }
        public AttributeWithConfidence Eyeglasses { get; set; }
        public AttributeWithConfidence Sunglasses { get; set; }
        public Gender Gender { get; set; }
        public AttributeWithConfidence Beard { get; set; }
        public AttributeWithConfidence Mustache { get; set; }
        public AttributeWithConfidence EyesOpen { get; set; }
        public AttributeWithConfidence MouthOpen { get; set; }
        public List<Emotion> Emotions { get; set; }
        public Pose Pose { get; set; }
        public Quality Quality { get; set; }
        /// <summary>
        /// Nullable, so a face built without a score keeps null rather than 0.
        /// </summary>
        public float? Confidence { get; set; }
        public AttributeWithConfidence FaceOccluded { get; set; }
        public EyeDirection EyeDirection { get; set; }
    }

    public class BoundingBox
    {
        /// <summary>
        /// Every box coordinate is nullable, and an absent value stays null.
        /// </summary>
        public float? Width { get; set; }
        public float? Height { get; set; }
        public float? Left { get; set; }
        public float? Top { get; set; }
    }

    public class AgeRange
    {
        public int? Low { get; set; }
        public int? High { get; set; }
    }

    public class AttributeWithConfidence
    {
        public bool? Value { get; set; }
        public float? Confidence { get; set; }
    }

    public class Gender
    {
        /// <summary>
        /// Not nullable, so a Gender whose value was never set holds GenderType's zero value.
        /// </summary>
        public GenderType Value { get; set; }

        public float? Confidence { get; set; }
    }

    public class Emotion
    {
        /// <summary>
        /// either HAPPY, SAD, ANGRY, CONFUSED,
        /// DISGUSTED, SURPRISED, CALM, UNKNOWN, or FEAR
        /// </summary>
        public string Type { get; set; }
        public float? Confidence { get; set; }
    }

    public class Pose
    {
        public float? Roll { get; set; }
        public float? Yaw { get; set; }
        public float? Pitch { get; set; }
    }

    public class Quality
    {
        public float? Brightness { get; set; }
        public float? Sharpness { get; set; }
    }

    public class EyeDirection
    {
        public float? Yaw { get; set; }
        public float? Pitch { get; set; }
        public float? Confidence { get; set; }
    }
}
