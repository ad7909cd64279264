/*
 * Contract for a request that packs its own data into multipart form content.
 */
using System.Net.Http;

namespace GalriVio.BaseClassLibrary.Core.Interfaces
{
    public interface IFileSyncRequest
    {
        MultipartFormDataContent GetForm();
    }
}
