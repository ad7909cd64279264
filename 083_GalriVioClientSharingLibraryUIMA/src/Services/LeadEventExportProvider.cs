using GalriVio.Client.ExportLibrary.Helpers;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Services
{
  // An event's lead-form Excel export - one row per leader. A session with several entries in `Leads`
  // fans out into one row per leader; without them the session-wide `LeadFormResults` gives one row.
  // Question columns are the distinct labels across all participants.
  public sealed class LeadEventExportProvider : IEventExportProvider
  {
    private readonly SessionRepository _sessions;
    private readonly EventManagementService _events;
    private readonly SettingsL10n _l10n;

    public LeadEventExportProvider(SessionRepository sessions, EventManagementService events, SettingsL10n l10n)
    {
      _sessions = sessions;
      _events = events;
      _l10n = l10n;
    }

    /// <summary>
    /// True exactly when the event has at least one row to export. It uses the same filter as
    /// BuildAsync and stops at the first participant.
    /// </summary>
    public bool HasData(int eventLocalId) => ParticipantsOf(eventLocalId).Any();

    public Task<EventExportFile?> BuildAsync(int eventLocalId, CancellationToken cancellationToken = default)
    {
      EventLocalEntity? evt = _events.Repository.GetById(eventLocalId);
      // An unknown event gives a null file rather than an exception.
      if (evt is null) return Task.FromResult<EventExportFile?>(null);

      // Materialised because the list is walked several times: for titles, each column flag and
      // the rows.
      List<Participant> players = ParticipantsOf(eventLocalId).ToList();

      // One content column per DISTINCT question label, in the order first seen - a participant
      // without an answer for a label just leaves a blank.
      List<string> titles = players.SelectMany(p => p.Answers.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

      // Player No only earns its column when some session has more than one leader; Score / Duration /
      // Consent Date / Hidden only when some participant actually has one.
      bool hasPlayer = players.GroupBy(p => p.SessionNo).Any(g => g.Count() > 1);
      bool hasScore = players.Any(p => p.Score is not null);
      bool hasDuration = players.Any(p => p.DurationMs is not null);
      bool hasConsent = players.Any(p => p.Consent is not null);
      bool hasHidden = players.Any(p => p.Hidden);

      var headers = new List<string> { _l10n["ExportColNo"] };
      if (hasPlayer) headers.Add(_l10n["ExportColPlayer"]);
      headers.AddRange(titles);
      if (hasScore) headers.Add(_l10n["ExportColScore"]);
      if (hasDuration) headers.Add(_l10n["ExportColDuration"]);
      headers.Add(_l10n["ExportColDate"]);
      if (hasConsent) headers.Add(_l10n["ExportColConsent"]);
      if (hasHidden) headers.Add(_l10n["ExportColHidden"]);

      // Cells must be added in the same order and under the same flags as the headers above. A new
      // column needs both places changed or every later column shifts.
      IEnumerable<IReadOnlyList<object?>> rows = players.Select(p =>
      {
        // The first cell is the session number, so every leader of one session shares it.
        var cells = new List<object?>(headers.Count) { p.SessionNo };
        if (hasPlayer) cells.Add(p.PlayerNo);

        foreach (string title in titles)
          cells.Add(p.Answers.TryGetValue(title, out string? answer) ? answer : null);

        if (hasScore) cells.Add(p.Score);
        // Milliseconds become seconds at one decimal, e.g. 12345 ms gives 12.3.
        if (hasDuration) cells.Add(p.DurationMs is not null ? Math.Round((p.DurationMs ?? 0) / 1000.0, 1) : (object?)null);
        cells.Add(p.When);
        if (hasConsent) cells.Add(p.Consent);
        if (hasHidden) cells.Add(p.Hidden ? _l10n["ExportYes"] : null);
        return cells;
      });

      string sheet = _l10n["ExportSheetLeads"];

      Stream bytes = XlsxTableWriter.Write(sheet, headers, rows);

      // A blank event name leaves just the sheet name, e.g. "{sheet}.xlsx".
      string fileName = (string.IsNullOrWhiteSpace(evt.EventName) ? sheet : $"{evt.EventName.Trim()} - {sheet}") + ".xlsx";
      return Task.FromResult<EventExportFile?>(new EventExportFile(fileName, bytes));
    }

    // One participant = one leader = one row, in a stable order (generated time, then local id).
    private IEnumerable<Participant> ParticipantsOf(int eventLocalId)
    {
      // A null list counts as empty. Only sessions whose form exists and was submitted are kept.
      IOrderedEnumerable<SessionResultEntity> sessions = ((_sessions.GetListByEventLocalId(eventLocalId) ?? new List<SessionResultEntity>())
        .Where(s => s.LeadFormOptions?.LeadFormExist == true && s.LeadFormResults?.LeadFormSubmitted == true))
        .OrderBy(s => s.GeneratedTime)
        .ThenBy(s => s.LocalId);

      int sessionNo = 0;
      foreach (SessionResultEntity s in sessions)
      {
        List<(int Player, SessionLeadFormResults Lead, Dictionary<string, string> Answers)> leads = Expand(s).ToList();
        // A session with no answering leader is skipped before taking a number, so session numbers
        // stay consecutive.
        if (leads.Count == 0) continue;

        int no = ++sessionNo;
        DateTime? when = Local(s.GeneratedTime);
        DateTime? consent = Local(s.DisclamerAcceptedTime);

        // Score is rounded to two decimals, e.g. 3.14159 gives 3.14.
        foreach ((int player, SessionLeadFormResults lead, Dictionary<string, string> answers) in leads)
          yield return new Participant(no, player, answers, lead.Score is { } sc ? Math.Round(sc, 2) : null, lead.DurationMs, when, consent, s.HiddenOnDevice);
      }
    }

    // The leaders behind one session -> their answers, preferring the per-player `Leads` and falling back
    // to the session-wide `LeadFormResults`. Leads that carry nothing are skipped.
    private static IEnumerable<(int Player, SessionLeadFormResults Lead, Dictionary<string, string> Answers)> Expand(SessionResultEntity s)
    {
      List<SessionLeadFormResults>? leads = s.Leads;
      // Once Leads has any entry, LeadFormResults is ignored even if every lead turns out empty.
      if (leads is { Count: > 0 })
      {
        for (int i = 0; i < leads.Count; i++)
        {
          SessionLeadFormResults? lead = leads[i];
          if (lead is null) continue;

          Dictionary<string, string> answers = AnswersOf(lead);
          // The player number is the 1-based position in Leads, so skipped null or empty leads
          // leave gaps, e.g. players 1 and 3.
          if (answers.Count > 0) yield return (i + 1, lead, answers);
        }

        yield break;
      }

      SessionLeadFormResults? single = s.LeadFormResults;
      if (single is not null)
      {
        Dictionary<string, string> answers = AnswersOf(single);
        if (answers.Count > 0) yield return (1, single, answers);
      }
    }

    // one leader's answers, matched by question label
    private static Dictionary<string, string> AnswersOf(SessionLeadFormResults lead)
    {
      // Case-insensitive, so "Email" and "email" share a title and a column.
      var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      foreach (LeadCaptureDataRow r in lead.LeadFormElements?.Rows ?? new List<LeadCaptureDataRow>())
      {
        if (r is null) continue;

        // a row's label is its title; without one, the row's value serves as the title.
        string? title = string.IsNullOrWhiteSpace(r.Label) ? r.Value?.Trim() : r.Label.Trim();
        string value = ValueOf(r);

        if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(value)) continue;

        // When two rows share a title, the later row wins.
        map[title] = value.Trim();
      }

      return map;
    }

    // a filled-in Answer wins; otherwise the ticked entries of AvailableOptions, comma-joined.
    private static string ValueOf(LeadCaptureDataRow r)
    {
      if (!string.IsNullOrWhiteSpace(r.Answer)) return r.Answer;
      if (r.IsSelecteds is { } marks && r.AvailableOptions is { } options)
      {
        var picked = new List<string>();
        // Mismatched lists pair only up to the shorter one. Extra marks or options are ignored.
        for (int i = 0; i < marks.Count && i < options.Count; i++)
          if (marks[i]) picked.Add(options[i]);

        if (picked.Count > 0) return string.Join(", ", picked);
      }

      return string.Empty;
    }

    private static DateTime? Local(DateTime? t)
    {
      // A missing or default DateTime becomes a blank cell.
      if (t is not DateTime dt || dt == default) return null;
      // Only UTC values are converted. Local and unspecified kinds pass through unchanged.
      return dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
    }

    private sealed record Participant(
      int SessionNo, int PlayerNo, Dictionary<string, string> Answers,
      double? Score, long? DurationMs, DateTime? When, DateTime? Consent, bool Hidden);
  }
}
