/*
 * Request body carrying one print result to be generated; the data may be null.
 */
using GalriVio.AuthLibrary.Core.Models;
using GalriVio.AuthLibrary.Core.Models.Dto;
using Newtonsoft.Json;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.PrintLibrary.Core.Models.Api;

public class PrintResultGenerateApiRequest
{
    public PrintResultDtoModel? PrintResultData { get; set; }
}
