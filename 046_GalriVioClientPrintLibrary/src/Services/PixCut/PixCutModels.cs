using System;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>Base exception raised by PixCut transport / protocol / device operations.</summary>
public class PixCutException : Exception
{
    public PixCutException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>Raised when a blocking read deadline elapses with no response.</summary>
public sealed class PixCutTimeoutException : PixCutException
{
    /// <summary>
    /// Carries no inner exception.
    /// </summary>
    public PixCutTimeoutException(string message) : base(message) { }
}

/// <summary>Raised when the device returns an ERR response or fails internally.</summary>
public sealed class PixCutDeviceException : PixCutException
{
    public PixCutDeviceException(string message, int? errorCode = null) : base(message)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Null when the device error carried no numeric code.
    /// </summary>
    public int? ErrorCode { get; }
}

/// <summary>Parsed result of the GetAllStatus ('S') response.</summary>
public sealed record PixCutStatus(
    int State,
    int SubState,
    IReadOnlyList<int> Alerts,
    string RawAlerts)
{
    /// <summary>True when the device is idle and ready for new commands.</summary>
    public bool IsIdle => State == 20;

    /// <summary>True when the device is busy processing a print job.</summary>
    public bool IsBusy => State == 40;

    /// <summary>True when the device is in an error state.</summary>
    public bool IsError => State == 60;

    public bool HasAlerts => Alerts.Count > 0;
    /// <summary>
    /// Needs at least one alert, because All over an empty list would be true; with no alerts this
    /// is false even though nothing needs recovering. Every listed code must be in
    /// PixCutAlerts.RecoverableCodes.
    /// </summary>
    public bool AllAlertsRecoverable => Alerts.Count > 0 && Alerts.All(PixCutAlerts.RecoverableCodes.Contains);
}

/// <summary>Parsed result of the GetDeviceInfo ('A') response.</summary>
public sealed record PixCutDeviceInfo(
    string Model,
    string Sku,
    string Firmware,
    string Hardware,
    string SerialNumber,
    int? MediaSize);
