/*
 * Picks the removal method, ChromeKeyRemover (0) or AiRemover (1). The parameterless constructor
 * leaves Type at zero, which is ChromeKeyRemover.
 */
using System;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models
{
    public enum BackgroundRemoverModelType
    {
        ChromeKeyRemover = 0,
        AiRemover = 1
    }
    public class BackgroundRemoverModel
    {
        public BackgroundRemoverModelType Type { get; set; }
        public BackgroundRemoverModel(BackgroundRemoverModelType type)
        {
            Type = type;
        }

        public BackgroundRemoverModel()
        {
        }

    }
}
