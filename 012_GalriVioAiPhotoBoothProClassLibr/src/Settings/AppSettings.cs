/*
 * Declares the booth modes and the single-or-multiple flow choice, with each member pinned to an
 * explicit integer value.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Extensions;
using GalriVio.AiPhotoBoothProClassLibrary.Helpers;
using System;

namespace GalriVio.AiPhotoBoothProClassLibrary.Settings
{
    public enum BoothMode
    {
        AiPhotoBooth = 0,
        Classic = 1,
        Video360 = 2,
        Glambot = 3,
        IDPassport = 4,

    }

    public enum FlowType
    {
        Single = 0,
        Multiple = 1
    }
}
