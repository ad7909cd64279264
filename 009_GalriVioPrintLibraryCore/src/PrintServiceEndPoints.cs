/*
 * Relative route strings for the print service, all under "print/" with no leading slash.
 */
namespace GalriVio.PrintLibrary.Core;

public static class PrintServiceEndPoints
{
    public const string GenerateResult = "print/generateresult";
    public const string UpdateResult = "print/updateresult";
    public const string GetResult = "print/getresult";
    public const string GetOnlineJob = "print/getonlinejob";
    public const string GetOnlineStationList = "print/getonlinestationlist";
}
