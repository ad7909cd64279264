/*
 * Global using directives bring these namespaces into scope for every C# file in the project, so
 * the library's sources can use dependency injection, logging, MAUI controls and layouts, HTTP and
 * JSON types, and the shared settings and SMS namespaces without per-file imports.
 */
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.Extensions.Logging;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Layouts;
global using System;
global using System.Net.Http;
global using System.Net.Http.Headers;
global using System.Net.Http.Json;
global using System.Text.Json;
global using System.Threading.Tasks;
global using GalriVio.Client.CommonLibrary.Interfaces;
global using GalriVio.Client.SettingsLibrary.Enums;
global using GalriVio.Client.SettingsLibrary.Helpers;
global using GalriVio.Client.SettingsLibrary.Interfaces;
global using GalriVio.Client.SettingsLibrary.Models;
global using GalriVio.Client.SmsServiceLibrary.Helpers;
global using GalriVio.Client.SmsServiceLibrary.Interfaces;
global using GalriVio.Client.SmsServiceLibrary.Models;
global using GalriVio.Client.SmsServiceLibrary.Services;
namespace GalriVio.Client.SmsServiceLibrary.UI.MAUI
{
    /// <summary>
    /// The class holds no state and only one protected member.
    /// </summary>
    public class _Imports
    {
        /// <summary>
        /// The body is empty, so calling Execute has no effect.
        /// </summary>
        protected void Execute() { }
    }
}
