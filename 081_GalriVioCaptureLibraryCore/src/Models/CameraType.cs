/*
 * Describes the selectable camera kinds, each with an id, localization keys and an image file
 * name. Every static property builds a new instance on each read, so compare by Id, not by
 * reference, and changes made to one instance do not reach later reads.
 */
using System.Collections.Generic;

namespace GalriVio.CaptureLibrary.Core.Models;

public class CameraType
{
    public CameraTypeId Id { get; set; }
    public string Value => Id.ToString();
    public string NameKey { get; set; }
    public string ImageSource { get; set; }
    public string DescriptionKey { get; set; }
    /// <summary>
    /// Matches by exact, case-sensitive ordinal comparison against each type's Value, the enum
    /// member name; any other string, such as "dslr", falls back to Webcam, and a null argument
    /// throws.
    /// </summary>
    public static CameraType GetCameraByIdString(string cameraValue)
    {
        if (cameraValue.Equals(Webcam.Value))
            return Webcam;
        if (cameraValue.Equals(DSLR.Value))
            return DSLR;
        if (cameraValue.Equals(GoPro.Value))
            return GoPro;
        if (cameraValue.Equals(DesktopEditing.Value))
            return DesktopEditing;
        return Webcam;
    }
    
    /// <summary>
    /// Returns a fresh list each call, with DesktopEditing first.
    /// </summary>
    public static IReadOnlyList<CameraType> GetAll() => new List<CameraType>
    {
        DesktopEditing,
        Webcam,
        DSLR,       
        GoPro  
    };
    
    public static CameraType Webcam
    {
        get
        {
            return new CameraType
            {
                Id = CameraTypeId.Webcam,
                ImageSource = "webcam.png",
                NameKey = "Webcam",
                DescriptionKey = "WebcamDesc",
            };
        }
    }

    public static CameraType DSLR
    {
        get
        {
            // DSLR, GoPro and DesktopEditing all use the same image file.
            return new CameraType
            {
                Id = CameraTypeId.DSLR,
                ImageSource = "offlinemode.png",
                NameKey = "DSLRCamera",
                DescriptionKey = "DSLRCameraDesc",
            };
        }
    }

    public static CameraType GoPro
    {
        get
        {
            return new CameraType
            {
                Id = CameraTypeId.GoPro,
                ImageSource = "offlinemode.png",
                NameKey = "GoPro",
                DescriptionKey = "GoProDesc",
            };
        }
    }
    
    public static CameraType DesktopEditing
    {
        get
        {
            return new CameraType
            {
                Id = CameraTypeId.DesktopEditing,
                ImageSource = "offlinemode.png",
                NameKey = "DesktopEditing",
                DescriptionKey = "DesktopEditingDesc",
            };
        }
    }
}
