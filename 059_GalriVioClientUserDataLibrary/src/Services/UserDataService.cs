/*
 * Serves the signed-in user's UserDataEntity, caching it after the first read from the local
 * repository by the account's UserId. On login it asks the server for the AI credit count in the
 * background, writes the count to the local record, and replaces the cached entity with the
 * result. On logout this class does nothing, so the cached entity stays.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Api;

namespace GalriVio.Client.UserDataLibrary.Services;

public class UserDataService : IUserDataService
{
    private UserDataEntity? current;
    private readonly IApiClientService _apiClient;
    private readonly IAccountInfoManager _accountManager;
    private readonly UserDataLocalRepository _userDataLocalRepository;

    private const int Timeout = 50;

    public UserDataEntity? Current
    {
        get
        {
            // A repository result with no object leaves the cache null, so the next read queries
            // the repository again.
            if (current == null)
            {
                var res = _userDataLocalRepository.Get(_accountManager.Current?.UserId);
                if (!res.Success) { current = null; }
                current = res.ResponseObject;
            }
            return current;
        }
    }

    public UserDataService(
        IApiClientService apiClient,
        IAccountInfoManager account,
        UserDataLocalRepository userDataLocalRepository,
        IAuthReadOnly auth)
    {
        _apiClient = apiClient;
        _accountManager = account;
        _userDataLocalRepository = userDataLocalRepository;

        auth.LoginStatusChanged += AuthService_LoginStatusChanged;
    }

    private void AuthService_LoginStatusChanged(object? sender, bool loggedIn)
    {
        System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
        if (loggedIn)
        {
            // Fire-and-forget so the login event is not held up by the network call; the response
            // and any exception are not observed.
            _ = Task.Run(async () =>
            {
                System.Diagnostics.Stopwatch st = System.Diagnostics.Stopwatch.StartNew();
                await this.GetAiCreditsAsync();
            });
        }
    }

    public async Task<GetAiCreditsResponse> GetAiCreditsAsync()
    {
        // Without an account or user id, a BadRequest response is returned without any network
        // call.
        if (_accountManager.Current == null || string.IsNullOrEmpty(_accountManager.Current.UserId))
        {
            var msg = new GetAiCreditsResponse() { Success = false };
            msg.StatusCode = System.Net.HttpStatusCode.BadRequest;
            msg.Message = "Account Info cannot be null or empty.";
            return msg;
        }

        string userId = _accountManager.Current.UserId;

        GetAiCreditsRequest request = new() { UserId = _accountManager.Current.UserId };
        var response = await _apiClient.SendPostRequest<GetAiCreditsRequest, GetAiCreditsResponse>($"userdata/getaicredits", request, 60);
        if (response.Success)
        {
            // The cache is replaced with whatever SetCreditsCount returns, so a failed local write
            // with no object clears it until the next lazy load.
            RepositoryResponse<UserDataEntity> res = _userDataLocalRepository.SetCreditsCount(userId, response.CreditsCount);
            current = res.ResponseObject;
        }
        return response;

    }
}
