/*
 * Extends BasicResponse with an optional returned object, built from a success flag alone.
 */
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.LocalDatabaseLibrary.Models;

public class RepositoryResponse<T>  : BasicResponse
{
    public RepositoryResponse(bool success) : base(success, "")
    {
    }

    public T? ResponseObject { get; set; }
}
