using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Event;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using Newtonsoft.Json;

namespace GalriVio.Client.UserDataLibrary.Services
{
    /// <summary>
    /// This account's settings as kept on the server
    /// (<c>/userdata/defaultsettings/*</c>): which file to offer and the event defaults.
    /// Every call goes online; a null result means "offline or absent".
    /// </summary>
    public sealed class AccountSettingsService
    {
        private readonly IApiClientService _api;
        private readonly IAppIdentity _app;

        private const int TimeoutSeconds = 20;

        public AccountSettingsService(IApiClientService api, IAppIdentity app)
        {
            _api = api;
            _app = app;
        }

        /// <summary>
        /// Cloud file id of a file-setting entry (<see cref="FileSettingEntry"/> inside the value), or
        /// null when absent / offline.
        /// </summary>
        public async Task<string?> GetFileCloudIdAsync(string key)
        {
            try
            {
                // Each getter fetches the full settings list on every call; nothing is cached
                // here, so repeated lookups each go online.
                var response = await _api.SendPostRequest<GetDefaultSettingsRequest, GetDefaultSettingsResponse>(
                    "/userdata/defaultsettings/get",
                    new GetDefaultSettingsRequest { AppIdentifier = _app.AppIdentifier },
                    TimeoutSeconds).ConfigureAwait(false);
                if (response == null || !response.Success)
                {
                    Trace.WriteLine($"[ACCOUNTSET] get failed key={key} code={response?.ResultCode}");
                    return null;
                }
                // File entries are read from AccountSettings, while event defaults come from
                // Settings in the same get response.
                var raw = response.AccountSettings?.FirstOrDefault(s => s.Key == key)?.Value;
                if (string.IsNullOrWhiteSpace(raw))
                {
                    return null;
                }
                // The stored value is itself JSON holding a FileSettingEntry; malformed JSON
                // throws into the catch and comes back as null.
                var entry = JsonConvert.DeserializeObject<FileSettingEntry>(raw);
                // A blank CloudId is reported as null, the same as a missing entry.
                return string.IsNullOrWhiteSpace(entry?.CloudId) ? null : entry!.CloudId;
            }
            catch (System.Exception ex)
            {
                // Exceptions are swallowed and returned as null, so callers cannot tell them from
                // an absent key; only this trace line tells them apart.
                Trace.WriteLine($"[ACCOUNTSET] get failed key={key}: {ex.GetType().Name}");
                return null;
            }
        }

        /// <summary>
        /// Server value of an event-setting entry — its <c>Value</c> string, or null when absent
        /// / offline.
        /// </summary>
        public async Task<string?> GetEventDefaultAsync(string key)
        {
            try
            {
                var response = await _api.SendPostRequest<GetDefaultSettingsRequest, GetDefaultSettingsResponse>(
                    "/userdata/defaultsettings/get",
                    new GetDefaultSettingsRequest { AppIdentifier = _app.AppIdentifier },
                    TimeoutSeconds).ConfigureAwait(false);
                if (response == null || !response.Success)
                {
                    Trace.WriteLine($"[ACCOUNTSET] event default get failed key={key} code={response?.ResultCode}");
                    return null;
                }
                var value = response.Settings?.FirstOrDefault(s => s.Key == key)?.Value;
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine($"[ACCOUNTSET] event default get failed key={key}: {ex.GetType().Name}");
                return null;
            }
        }

        /// <summary>
        /// Write an event-setting value through the get→replace/save cycle: the entry list is read
        /// (with its VersionNumber), the key replaced, and the whole list saved with
        /// ExpectedVersion — retried once on a version conflict. Returns null on success
        /// or an error detail.
        /// </summary>
        public async Task<string?> SetEventDefaultAsync(string key, string? value, string? valueType)
        {
            try
            {
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    var current = await _api.SendPostRequest<GetDefaultSettingsRequest, GetDefaultSettingsResponse>(
                        "/userdata/defaultsettings/get",
                        new GetDefaultSettingsRequest { AppIdentifier = _app.AppIdentifier },
                        TimeoutSeconds).ConfigureAwait(false);
                    if (current == null || !current.Success)
                    {
                        return $"read failed ({current?.ResultCode})";
                    }

                    // Replace any existing entry for this key, keep the rest, then re-add the value.
                    var others = (current.Settings ?? new List<SettingEntry>())
                        .Where(s => s.Key != key).ToList();
                    // A null value leaves the key out of the saved list, so passing null removes
                    // the entry.
                    if (value != null)
                    {
                        others.Add(new SettingEntry { Key = key, Value = value, Type = valueType });
                    }

                    // The whole list is saved, not just this key, so ExpectedVersion from the same
                    // read keeps entries another client saved in between from being overwritten.
                    var response = await _api.SendPostRequest<SaveDefaultSettingsRequest, SaveDefaultSettingsResponse>(
                        "/userdata/defaultsettings/save",
                        new SaveDefaultSettingsRequest
                        {
                            AppIdentifier = _app.AppIdentifier,
                            Settings = others,
                            ExpectedVersion = current.VersionNumber,
                        },
                        TimeoutSeconds).ConfigureAwait(false);
                    if (response?.Success == true)
                    {
                        Trace.WriteLine($"[ACCOUNTSET] event default set key={key} ok v{response.VersionNumber}");
                        return null;
                    }
                    var problems = response?.Problems;
                    // detail stays null when the server lists no problems, so the return below
                    // falls back to the result code text.
                    string detail = problems is { Count: > 0 }
                        ? string.Join("; ", problems.Select(x => $"{x.Key}: {x.Message}"))
                        : null!;
                    Trace.WriteLine($"[ACCOUNTSET] event default set key={key} failed code={response?.ResultCode} {detail}");
                    // Only a stale-version rejection on the first attempt loops back; the next
                    // pass re-reads the list and its VersionNumber. Any other failure, or a second
                    // conflict, returns at once.
                    if (response?.ResultCode == UserDataResultCode.Conflict && attempt == 0)
                    {
                        continue; // version raced — re-read and retry once
                    }
                    return detail ?? $"save failed ({response?.ResultCode})";
                }
                return "version conflict";
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine($"[ACCOUNTSET] event default set failed key={key}: {ex.GetType().Name}");
                // Exceptions come back as the exception type name, so callers always get a
                // non-null error string rather than a throw.
                return ex.GetType().Name;
            }
        }

        /// <summary>
        /// Set this account's file setting (<see cref="FileType"/> in the typed
        /// <c>FileSettingEntry</c> value) through the single-key account route; a null
        /// <paramref name="cloudId"/> clears the value. Returns success.
        /// </summary>
        public async Task<bool> SetFileAsync(string key, string? cloudId, FileType type)
        {
            try
            {
                // With a null cloudId the request carries a null Value. Otherwise the typed entry
                // is serialized with LocalId -1 and IsToggled true.
                var valueJson = cloudId == null ? null : JsonConvert.SerializeObject(new FileSettingEntry
                {
                    Key = key,
                    CloudId = cloudId,
                    IsToggled = true,
                    LocalId = -1,
                    Type = type,
                });
                var response = await _api.SendPostRequest<SetAccountSettingRequest, UserDataResponse>(
                    "/userdata/defaultsettings/account/set",
                    new SetAccountSettingRequest
                    {
                        AppIdentifier = _app.AppIdentifier,
                        Key = key,
                        Value = valueJson,
                    },
                    TimeoutSeconds).ConfigureAwait(false);
                // A null response counts as failure.
                bool ok = response?.Success ?? false;
                Trace.WriteLine($"[ACCOUNTSET] set key={key} type={type} ok={ok} code={response?.ResultCode}");
                return ok;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine($"[ACCOUNTSET] set failed key={key}: {ex.GetType().Name}");
                return false;
            }
        }
    }
}
