/*
 * Route strings for the face swap operations, grouped by gallery, gallery–event, target,
 * target–gallery and run management.
 */
namespace GalriVio.FaceSwapLibrary.Core
{
    /// <summary>
    /// Contains the end access points for the faces library
    /// </summary>
    public class FaceSwapEndPoints
    {
        #region GalleryManagement

        /// <summary>
        /// These are const, so each value is copied into the assemblies that use it at compile
        /// time; changing a route means rebuilding those callers.
        /// </summary>
        public const string FaceSwapCreateNewGallery = "faceswap/creategallery";
        public const string FaceSwapUpdateGallery = "faceswap/updategallery";
        public const string GetOwnGalleries = "faceswap/getowngalleries";
        public const string GetGallery = "faceswap/getgallery";
        public const string DeleteGallery = "faceswap/deletegallery";

        #endregion

        #region GalleryEventManagement

        public const string GetEventGalleryJuncs = "faceswap/geteventgalleries";
        public const string FaceSwapUpdateGalleryEventOrder = "faceswap/updategalleryeventorder";
        public const string FaceSwapConnectGalleryEvent = "faceswap/connectgalleryevent";
        public const string FaceSwapDisconnectGalleryEvent = "faceswap/disconnectgalleryevent";

        #endregion

        #region TargetManagement

        public const string FaceSwapCreateNewTarget = "faceswap/createtarget";
        public const string GetOwnTargets = "faceswap/getowntarget";

        #endregion

        #region TargetGalleryManagement

        public const string FaceSwapConnectTargetGallery = "faceswap/connecttargetgallery";
        public const string FaceSwapDisconnectTargetGallery = "faceswap/disconnecttargetgallery";
        public const string FaceSwapUpdateTargetGallery = "faceswap/updatetargetgallery";
        public const string FaceSwapGetOwnTargetGalleryJuncs = "faceswap/getowntargetgalleries";
        public const string FaceSwapRestoreDefaultGallery = "faceswap/restoredefaultgallery";

        #endregion

        #region RunManagement

        /// <summary>
        /// Starts a run, which pairs with FaceSwapGenerateRunRequest; GetResult later fetches a
        /// stored result by its cloud id through FaceSwapGenerateGetResultRequest.
        /// </summary>
        public const string GenerateResult = "faceswap/generateresult";
        public const string GetResult = "faceswap/getresult";

        #endregion
    }
}
