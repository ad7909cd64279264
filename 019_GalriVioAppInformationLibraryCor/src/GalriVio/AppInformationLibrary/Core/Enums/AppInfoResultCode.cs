/*
 * Result codes for app info requests; AppDoesNotExist is 0, so an unset code reads as that value.
 */
using System.ComponentModel;

namespace GalriVio.AppInformationLibrary.Core.Enums
{
    public enum AppInfoResultCode
    {
        [Description("App does Not Exist")]
        AppDoesNotExist,
        Success
    }
}
