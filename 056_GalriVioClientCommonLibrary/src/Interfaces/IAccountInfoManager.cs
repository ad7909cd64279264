/*
 * Exposes a nullable current account and a setter that reports its outcome as a BasicResponse.
 */
using GalriVio.Client.CommonLibrary.Models;

namespace GalriVio.Client.CommonLibrary.Interfaces
{
    public interface IAccountInfoManager
    {
        public AccountInfo? Current { get; }
        BasicResponse SetValues(AccountInfo account);
    }
}
