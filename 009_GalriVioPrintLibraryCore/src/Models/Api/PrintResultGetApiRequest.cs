/*
 * Request that names a print result by cloud id; the id is nullable.
 */
using GalriVio.AuthLibrary.Core.Models;
using GalriVio.AuthLibrary.Core.Models.Dto;
using Newtonsoft.Json;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.PrintLibrary.Core.Models.Api;

public class PrintResultGetApiRequest
{
    public string? PrintResultCloudId { get; set; }
}
