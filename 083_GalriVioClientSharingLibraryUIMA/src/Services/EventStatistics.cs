/*
 * Supplies per-event statistics (successful sessions with result media, completed emails,
 * non-failed prints and AI credit totals) read from three local repositories, with an optional
 * server lookup for credits. The constructor subscribes to the insert and update events of each
 * repository and raises StatisticsChanged when an entity is in a qualifying state, so listeners
 * can query the count methods again. Each count method queries its repository on every call and
 * keeps no cached totals. The server credit method returns null on every failure path instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.PrintLibrary;
using GalriVio.Client.PrintLibrary.Repositories;
using GalriVio.Client.PrintLibrary.Models.Entities;
using GalriVio.Client.EmailServiceLibrary;
using GalriVio.Client.EmailServiceLibrary.Repositories;
using GalriVio.Client.EmailServiceLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.FileManagementLibrary.Models;
using PrintJobStatus = GalriVio.PrintLibrary.Core.Models.Dto.PrintJobStatus;
using SessionProcessStatus = GalriVio.SessionManagementLibrary.Core.Models.Dto.SessionProcessStatus;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Services
{
    public class EventStatistics : IEventStatistics
    {
        private SessionRepository _sessionRepository;
        private PrintResultRepository _printRepository;
        private EmailResultRepository _emailRepository;
        /// <summary>
        /// Optional, so the class can be built without API access; GetServerAiCreditsAsync then
        /// always returns null.
        /// </summary>
        private readonly IApiClientService? _apiClientService;

        /// <summary>
        /// Handlers always receive -1 as the argument rather than a count, so they must call the
        /// count methods to get current values.
        /// </summary>
        public event EventHandler<int>? StatisticsChanged;

        public EventStatistics(SessionRepository sessionRepository,
                            PrintResultRepository printRepository,
                            EmailResultRepository emailRepository,
                            IApiClientService? apiClientService = null)
        {
            _apiClientService = apiClientService;
            _sessionRepository = sessionRepository;
            _printRepository = printRepository;
            _emailRepository = emailRepository;

            // Inserts and updates share one handler, so an entity updated several times while
            // qualifying raises StatisticsChanged each time.
            _sessionRepository.NewEntityInserted += OnSessionChanged;
            _sessionRepository.EntityUpdated += OnSessionChanged;

            _emailRepository.NewEntityInserted += OnEmailChanged;
            _emailRepository.EntityUpdated += OnEmailChanged;

            _printRepository.NewEntityInserted += OnPrintChanged;
            _printRepository.EntityUpdated += OnPrintChanged;
        }

        private void OnSessionChanged(object? sender, SessionResultEntity? e)
        {
            if (e != null && e.ProcessStatus == SessionProcessStatus.Completed)
            {
                StatisticsChanged?.Invoke(this, -1);
            }
        }

        private void OnEmailChanged(object? sender, EmailResultLocalEntity? e)
        {
            if (e != null && e.Status == EmailResultLocalStatus.Completed)
            {
                StatisticsChanged?.Invoke(this, -1);
            }
        }

        private void OnPrintChanged(object? sender, PrintResultLocalEntity? e)
        {
            // Mirrors the GetPrintsCount filter: any status other than Failed qualifies, so a job
            // can raise the event before it finishes.
            if (e != null && e.JobStatus != PrintJobStatus.Failed)
            {
                StatisticsChanged?.Invoke(this, -1);
            }
        }

        /// <summary>
        /// Takes one media per successful session, the last entry of its ResultMedias; for a
        /// session with media [A, B] only B is returned. Sessions with a null or empty list are
        /// skipped.
        /// </summary>
        public List<MediaDbInfo> GetSuccessfullResultMedias(int eventLocalId)
        {
            return _sessionRepository.GetSuccessfullListByEventLocalId(eventLocalId)
                                    .Where(s => s.ResultMedias != null && s.ResultMedias.Count > 0)
                                    .Select(s => s.ResultMedias.LastOrDefault())
                                    .Select(m => new MediaDbInfo(m.CloudId, m.LocalId, m.MediaType))
                                    .ToList();
        }

        /// <summary>
        /// Uses the same filter as GetSuccessfullResultMedias, so for unchanged data it equals the
        /// number of items that method returns.
        /// </summary>
        public int GetMediaCount(int eventLocalId)
        {
            return _sessionRepository.GetSuccessfullListByEventLocalId(eventLocalId)
                                    .Where(s => s.ResultMedias != null && s.ResultMedias.Count > 0)
                                    .Count();
        }

        /// <summary>
        /// Counts only emails whose status is Completed, the same rule that triggers
        /// StatisticsChanged in OnEmailChanged.
        /// </summary>
        public int GetSharesCount(int eventLocalId)
        {
            return _emailRepository.GetEmailsByEventLocalId(eventLocalId)
                                    .Where(e => e.Status == EmailResultLocalStatus.Completed)
                                    .Count();
        }

        public int GetEmailCount(int eventLocalId)
        {
            return _emailRepository.GetEmailsByEventLocalId(eventLocalId)
                                    .Where(e => e.Status == EmailResultLocalStatus.Completed)
                                    .Count();
        }

        /// <summary>
        /// Counts every print whose status is not Failed, including jobs still in progress.
        /// </summary>
        public int GetPrintsCount(int eventLocalId)
        {
            return _printRepository.GetPrintsByEventLocalId(eventLocalId)
                                    .Where(p => p.JobStatus != PrintJobStatus.Failed)
                                    .Count();
        }

        /// <summary>
        /// A null result means no server figure is available, whether the id is empty, no API
        /// client was given, the request failed or threw, or the response has no entry for this
        /// event. GetAiCredits gives the locally computed total.
        /// </summary>
        public async Task<int?> GetServerAiCreditsAsync(string eventCloudId)
        {
            if (string.IsNullOrEmpty(eventCloudId)) return null;

            if (_apiClientService == null)
            {
                System.Diagnostics.Trace.WriteLine("[EVENTCREDIT] IApiClientService verilmedi (urun factory'si) -> yerel hesap");
                return null;
            }

            try
            {
                // The request takes a list of ids, but only this one event is sent, and its id is
                // also the key looked up in the response dictionary.
                var req = new GalriVio.UserDataLibrary.Core.Models.Api.GetEventCreditSpendRequest
                {
                    EventCloudIds = new List<string> { eventCloudId }
                };

                var resp = await _apiClientService.SendPostRequest<
                    GalriVio.UserDataLibrary.Core.Models.Api.GetEventCreditSpendRequest,
                    GalriVio.UserDataLibrary.Core.Models.Api.GetEventCreditSpendResponse>(
                        "/userdata/geteventcreditspend", req, 60);

                if (resp == null || !resp.Success)
                {
                    System.Diagnostics.Trace.WriteLine($"[EVENTCREDIT] sunucu okumasi basarisiz event={eventCloudId} code={resp?.ResultCode} -> yerel hesap");
                    return null;
                }

                // Both a missing key and a null value for the key are treated as no server data.
                if (resp.Items == null || !resp.Items.TryGetValue(eventCloudId, out var dto) || dto == null)
                {
                    System.Diagnostics.Trace.WriteLine($"[EVENTCREDIT] sunucuda damgali harcama yok event={eventCloudId} -> yerel hesap");
                    return null;
                }

                System.Diagnostics.Trace.WriteLine($"[EVENTCREDIT] sunucu event={eventCloudId} net={dto.Net} consumed={dto.Consumed} refunded={dto.Refunded}");
                // Returns the net figure. Consumed and refunded are only written to the trace.
                return dto.Net;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[EVENTCREDIT] hata event={eventCloudId}: {ex.GetType().Name} -> yerel hesap");
                return null;
            }
        }

        public int GetAiCredits(int eventLocalId)
        {
            var sessions = _sessionRepository.GetSuccessfullListByEventLocalId(eventLocalId);

            // Sums the per-session credits before rounding once. Math.Round defaults to
            // round-half-to-even, so sessions of 0.5, 1.0 and 1.0 total 2.5 and give 2, while a
            // total of 3.5 gives 4.
            return (int)Math.Round(sessions.Sum(s => s.ConsumedCredits));
        }
    }
}
