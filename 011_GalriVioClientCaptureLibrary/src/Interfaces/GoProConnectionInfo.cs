/*
 * View state for GoPro connection status, with connecting and reconnect flags.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.Client.CaptureLibrary.Interfaces;






public record GoProConnectionInfo(
    string StatusText,
    string StatusCssClass,
    bool IsConnecting,
    bool ShowReconnect);
