/*
 * Fixed generation figures: 30 credits per run, 15 for a test run, and about 50 seconds to
 * generate.
 */
namespace GalriVio.Client.AiMotionVideoLibrary.Models
{
    public class AiMotionVideoModel
    {
        public float RequiredCredits => 30;

        public float RequiredTestCredits => 15;

        public int EstimatedGenerationTimeSeconds => 50;
    }
}
