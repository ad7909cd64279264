/*
 * Wraps a SessionManagerService and re-exposes its state, events and actions through
 * ISharingSession. The constructor subscribes to the service's events and re-raises each one with
 * this adapter as the sender. Properties read through to the service on every access instead of
 * caching, and action methods forward straight to the service.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.PrintLibrary.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.SessionManagementLibrary.Services;

/// <summary>
/// Adapter exposing SessionManagerService state as the read-only Data.Interfaces contract.
/// </summary>
public sealed class SessionManagerSharingSession : ISharingSession
{
    private readonly SessionManagerService _session;

    /// <summary>
    /// Handlers are attached here, so each adapter built over the same service re-raises every
    /// event independently.
    /// </summary>
    public SessionManagerSharingSession(SessionManagerService session)
    {
        _session = session;

        // SessionStarted fires only if the service already has a current result when a template is
        // selected; otherwise that selection raises nothing here.
        _session.SessionTemplateSelected += (_, _) =>
        {
            if (_session.CurrentResult is { } result)
                SessionStarted?.Invoke(this, result);
        };
        _session.PreviewRenderCompleted += (_, e) => PreviewReady?.Invoke(this, e);
        _session.ResultRenderCompleted += (_, e) => ResultReady?.Invoke(this, e);
        _session.SessionSyncedToCloud += (_, e) => CloudReady?.Invoke(this, e);
        _session.SessionCompleted += (_, e) => Completed?.Invoke(this, e);
    }

    public SessionResultEntity? CurrentResult => _session.CurrentResult;

    /// <summary>
    /// The repository is cast to the SQLite base type to reach GetById, so any other repository
    /// type makes this throw InvalidCastException.
    /// </summary>
    public SessionResultEntity? Reload(int localId) =>
        ((BaseRepositorySQLite<SessionResultEntity>)_session.Repository).GetById(localId);

    public event EventHandler<SessionResultEntity>? SessionStarted;
    public event EventHandler<SessionResultEntity>? PreviewReady;
    public event EventHandler<SessionResultEntity>? ResultReady;
    public event EventHandler<SessionResultEntity>? CloudReady;
    public event EventHandler<SessionResultEntity>? Completed;

    /// <summary>
    /// A fresh list is built on every read, and a null gallery yields an empty list rather than
    /// null.
    /// </summary>
    public IReadOnlyList<SharingGalleryItem> EventGallery =>
        _session.SessionResultsGalleryOfEvent
            ?.Select(x => new SharingGalleryItem(x.MediaLocalId, x.MediaType, x.OrderId))
            .ToList() ?? new List<SharingGalleryItem>();

    public ObservableCollection<ProcessResult> ProcessResults => _session.ProcessResults;

    public long RemainingPaidPrints => _session.RemainingSessionPaymentPrints;

    public SharingPrintLayout PrintLayout
    {
        get
        {
            // With no declared size, WidthPx and HeightPx stay null, while the cut and two-up
            // flags are still read.
            DeclaredPrintSize? declared = _session.GetCurrentDeclaredPrintSize();
            return new SharingPrintLayout
            {
                WidthPx = declared?.WidthPx,
                HeightPx = declared?.HeightPx,
                Use2InchCut = _session.GetCurrentUse2InchCut(),
                CombineTwoUp = _session.GetCurrentCombineTwoUp(),
                PrintTwoAtOnce = _session.GetCurrentPrintTwoAtOnce(),
            };
        }
    }

    /// <summary>
    /// Both overloads pass true first; the parameterless one behaves like CompleteAsync(false).
    /// </summary>
    public Task<bool> CompleteAsync() => _session.CompleteSession(true, false);

    public Task<bool> CompleteAsync(bool timedOut) => _session.CompleteSession(true, timedOut);

    /// <summary>
    /// These capabilities are constant, so callers checking them always proceed.
    /// </summary>
    public bool CanRetakeWithSameCaptures => true;

    public void RetakeWithSameCaptures() => _session.ReUseCaptures();

    public bool CanSaveDrawing => true;

    public Task<int> SaveDrawnResultAsync(byte[] pngBytes, int replaceImageLocalId = 0) =>
        _session.SaveDrawnResultAsync(pngBytes, replaceImageLocalId);

    /// <summary>
    /// Arguments and the returned task pass through from the service unchanged.
    /// </summary>
    public Task<int> SaveDrawnVideoResultAsync(byte[] strokesPngBytes, int targetVideoLocalId, int replaceResultLocalId = 0) =>
        _session.SaveDrawnVideoResultAsync(strokesPngBytes, targetVideoLocalId, replaceResultLocalId);
}
