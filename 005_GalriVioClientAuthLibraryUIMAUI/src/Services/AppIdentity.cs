/*
 * Exposes the app identifier given at construction and the running app's version; both property
 * setters ignore any value assigned to them.
 */
using System;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public class AppIdentity : IAppIdentity
    {
        private readonly string _appIdentifier;

        public AppIdentity(string appIdentifier)
        {
            _appIdentifier = appIdentifier;
        }

        public string AppIdentifier
        {
            get => _appIdentifier;
            set { }
        }

        public Version AppVersion
        {
            get
            {
                var nv = AppInfo.Version;
                // Negative components are clamped to 0; for example, a version 2.5 whose Build is
                // the undefined value -1 comes out as 2.5.0.
                return new Version(Math.Max(nv.Major, 0), Math.Max(nv.Minor, 0), Math.Max(nv.Build, 0));
            }
            set { }
        }
    }
}
