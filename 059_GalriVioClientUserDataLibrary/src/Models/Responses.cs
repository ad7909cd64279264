/*
 * Outcomes of cloud create, update and get calls. Each carries success, the HTTP status, a
 * result-code name, a message and the returned DTO. Update results also report the server version,
 * the server timestamp and a conflict count.
 */
using System.Net;
using GalriVio.UserDataLibrary.Core.Interfaces;

namespace GalriVio.Client.UserDataLibrary.Models;

public class CloudCreateResult<TDtoModel>
    where TDtoModel : class, IVersionControlDtoModel
{
    public bool Success { get; init; }
    public HttpStatusCode StatusCode { get; init; }
    public string? ResultCodeName { get; init; }
    public string? Message { get; init; }
    public TDtoModel? DtoModel { get; init; }
}

/// <summary>
/// ResultCode is a struct type chosen by the caller, typically an enum, and it sits alongside its
/// name as a string. The create result carries only the name.
/// </summary>
public class CloudUpdateResult<TDtoModel, TResultCode>
    where TDtoModel : class, IVersionControlDtoModel
    where TResultCode : struct
{
    public bool Success { get; init; }
    public HttpStatusCode StatusCode { get; init; }
    public TResultCode ResultCode { get; init; }
    public string? ResultCodeName { get; init; }
    public string? Message { get; init; }
    public long ServerVersion { get; init; }
    public DateTime ServerUpdatedAtUtc { get; init; }
    public TDtoModel? DtoModel { get; init; }
    public int ConflictCount { get; init; }
}

public class CloudGetResult<TDtoModel, TResultCode>
    where TDtoModel : class, IVersionControlDtoModel
    where TResultCode : struct
{
    public bool Success { get; init; }
    public HttpStatusCode StatusCode { get; init; }
    public TResultCode ResultCode { get; init; }
    public string? ResultCodeName { get; init; }
    public string? Message { get; init; }
    public TDtoModel? DtoModel { get; init; }
}
