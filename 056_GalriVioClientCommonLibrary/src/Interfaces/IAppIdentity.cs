/*
 * Holds a settable string identifier and a System.Version for the application.
 */
using System;

namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface IAppIdentity
    {
        string AppIdentifier { get; set; }
        Version AppVersion { get; set; }
    }
}
