/*
 * Simple success-and-message result type with no logic.
 */
namespace GalriVio.Client.CommonLibrary.Models;

public class BasicResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }

    public BasicResponse()
    {
    }

    /// <summary>
    /// A call with no arguments binds to the parameterless constructor instead, so Message stays
    /// null rather than empty.
    /// </summary>
    public BasicResponse(bool success = false, string message = "")
    {
        Success = success;
        Message = message;
    }
}
