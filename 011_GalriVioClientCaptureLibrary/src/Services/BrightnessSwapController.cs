/*
 * Swaps DSLR exposure settings between a brighter or darker live-view preview and the operator's
 * capture values around each shot. Slider changes, settings notices and countdown/completion
 * events each schedule work on background tasks. Every camera write goes through one semaphore
 * after waiting for the camera to be ready, and the private Core methods assume that semaphore is
 * already held. Capture values live in four cached fields, filled from a camera snapshot, an
 * operator update or recovery, and preview values are derived by moving along the camera's
 * allowed-value list. After each write, the difference between capture and written values is
 * persisted, so that the first locked operation of a later process can tell whether the camera was
 * left on preview values and then adopt or discard that record.
 */
using System.Diagnostics;
using System.Globalization;

using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Services
{
    /// <summary>
    /// DSLR 밝기 모드: 라이브뷰 밝기 조절바에 반응하여 촬영 파라미터를 미리보기 값으로 교체하고,
    /// 촬영 직전에는 촬영값으로 복원한 뒤 촬영 완료 후 미리보기 값을 다시 적용한다.
    ///
    /// 전략은 카메라 현재 상태가 결정한다(GetSwapStrategy):
    ///  - Ec       : ExposureCompensation(±EV) 1개만 교체
    ///  - IsoAvTv  : ISO+Av+Tv 3개 교체(Manual 모드이거나 Ec를 쓸 수 없을 때)
    /// 촬영값은 카메라 현재값 스냅샷(GetSnapshot)을 표본으로 쓴다.
    /// 우회 상태는 저장소에 지속 저장되어, 크래시 후 재시작 시 방치된 우회값을 복원한다.
    /// </summary>
    public sealed class BrightnessSwapController
    {
        /// <summary>
        /// Property keys passed to the accessor and used as dictionary keys both for writes and in
        /// the persisted swap state; KeyMode is only read, to detect manual mode.
        /// </summary>
        public const string KeyEc = "ExposureCompensation";
        public const string KeyIso = "Iso";
        public const string KeyAperture = "Aperture";
        public const string KeyShutterSpeed = "ShutterSpeed";
        public const string KeyMode = "Mode";

        /// <summary>밝기 조절 입력 디바운스(ms).</summary>
        private const int PreviewDebounceMs = 250;
        /// <summary>설정 변경 통지 후 전략 재평가 디바운스(ms).</summary>
        private const int StrategyReapplyDebounceMs = 500;
        /// <summary>촬영 게이트 강제 해제까지의 시간(ms).</summary>
        private const int CaptureInFlightWatchdogMs = 30000;
        /// <summary>미리보기 후보로 허용하는 최대 셔터 노출 시간(초, 1/15s).</summary>
        private const double MaxPreviewExposureSeconds = 1.0 / 15.0;

        /// <summary>DSLR 속성 읽기/쓰기 접근자.</summary>
        private readonly IDslrPropertyAccessor _accessor;
        /// <summary>촬영 시작 직전 브라이트니스 복원 선점 여유(ms).</summary>
        private readonly int _capturePreSwapMs;
        /// <summary>브라이트니스 적용/복원 후 카메라 값을 다시 읽도록 알리는 콜백.</summary>
        private readonly Action? _onSettingsChanged;
        /// <summary>브라이트니스 우회 상태 지속 저장소 — 크래시 후 재시작 시 우회 카메라 설정 방치 방어.</summary>
        private readonly IBrightnessSwapStateStore? _store;
        /// <summary>leftover 복원 판정 결과(케이스명, 상세)를 알리는 관측 콜백.</summary>
        private readonly Action<string, string>? _onLeftoverHandled;

        // 카메라 촬영값 캐시
        private string? _captureEcValue;
        /// <summary>
        /// These caches are null until a snapshot, an operator update or recovery fills them; a
        /// null or empty value makes TryAddPreview and TryAddRestore skip that key.
        /// </summary>
        private string? _captureIsoValue;
        private string? _captureAvValue;
        private string? _captureTvValue;

        /// <summary>
        /// 촬영값 캐시가 유효한지. false이면 다음 미리보기 적용 시 카메라 현재값으로 다시 스냅샷한다.
        /// </summary>
        private bool _captureSnapshotValid = false;

        /// <summary>leftover 복원 처리가 이미 수행됐는지 — 프로세스당 1회.</summary>
        private bool _recoveryDone = false;

        /// <summary>현재 미리보기(밝기 적용) 상태인지.</summary>
        private bool _inPreviewMode;

        /// <summary>현재 밝기 정규화 값(-1.0~1.0). 밝기 슬라이더 값 (value/50.0).</summary>
        private double _currentBrightnessNormalized;

        /// <summary>마지막으로 미리보기를 적용한 전략. 복원 시 같은 전략의 키를 되돌리는 데 사용한다.</summary>
        private SwapStrategy _lastAppliedStrategy = SwapStrategy.None;

        /// <summary>촬영 사이클 진행 중 여부 — 촬영 중 미리보기 적용 차단.</summary>
        private volatile bool _captureInFlight;

        /// <summary>일시 정지 상태 — 일시 정지 중에는 미리보기를 적용하지 않는다.</summary>
        private volatile bool _suspended;

        /// <summary>밝기 조절 디바운스 예약이다.</summary>
        private CancellationTokenSource? _previewDebounceCts;

        /// <summary>설정 변경 통지 후 전략 재평가 예약이다.</summary>
        private CancellationTokenSource? _strategyReapplyCts;

        /// <summary>촬영 직전 우회 속성을 복원하는 예약이다.</summary>
        private CancellationTokenSource? _captureSwapScheduleCts;

        /// <summary>촬영 게이트 워치독 — 카운트다운/결과 누락에도 촬영 게이트가 영구 지속되지 않게 강제 해제한다.</summary>
        private CancellationTokenSource? _captureInFlightWatchdogCts;

        /// <summary>
        /// 복원/미리보기 적용을 직렬화한다.
        /// </summary>
        private readonly SemaphoreSlim _previewProfileLock = new(1, 1);

        /// <summary>
        /// capturePreSwapMs is how long before the end of a countdown the capture values are
        /// restored; with no store, recovery completes at once and nothing is persisted.
        /// </summary>
        public BrightnessSwapController(IDslrPropertyAccessor accessor, int capturePreSwapMs, Action? onSettingsChanged = null,
                                        IBrightnessSwapStateStore? stateStore = null, Action<string, string>? onLeftoverHandled = null)
        {
            _accessor = accessor;
            _capturePreSwapMs = capturePreSwapMs;
            _onSettingsChanged = onSettingsChanged;
            _store = stateStore;
            _onLeftoverHandled = onLeftoverHandled;
        }

        /// <summary>
        /// 밝기 정규화 값을 초기 슬라이더 값으로 주입한다(화면 진입 시점).
        /// </summary>
        public void SeedBrightness(int brightness)
        {
            // The integer slider maps to -1..1 by dividing by 50, so 25 gives 0.5 and 80 gives
            // 1.6, clamped to 1.0; only a slider value of 0 falls under the 0.0001 neutral
            // threshold used elsewhere, since the smallest nonzero step is 0.02.
            _currentBrightnessNormalized = Math.Clamp(brightness / 50.0, -1.0, 1.0);
        }

        public bool IsInPreviewMode => _inPreviewMode;

        public bool IsSuspended => _suspended;

        /// <summary>
        /// 일시 정지 상태를 반영한다. 정지 시 예약된 재적용을 취소하고 촬영값으로 복원하며,
        /// 복귀 시 밝기가 0이 아니면 미리보기를 다시 적용한다.
        /// </summary>
        public async Task SetSuspendedAsync(bool suspended, CancellationToken ct = default)
        {
            // A repeated call with the same flag does nothing, so a resume only reapplies preview
            // after an actual suspend.
            if (_suspended == suspended) return;
            _suspended = suspended;

            if (suspended)
            {
                // 진행 중인 디바운스 미리보기/전략 재평가를 취소한다.
                try { _previewDebounceCts?.Cancel(); } catch { }
                // Pending debounced work is cancelled before taking the lock; tasks that already
                // started also check _suspended, which is set above, and skip.
                try { _strategyReapplyCts?.Cancel(); } catch { }
                await _accessor.WaitUntilReadyAsync(ct).ConfigureAwait(false);
                await _previewProfileLock.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    // One-time leftover recovery runs under the lock first, since it may set
                    // _inPreviewMode and the capture caches that the restore below relies on.
                    RecoverLeftoverCore();
                    if (_inPreviewMode) await ApplyCaptureCoreAsync(ct).ConfigureAwait(false);
                }
                finally
                {
                    _previewProfileLock.Release();
                }
            }
            else
            {
                // When resuming without an active preview, the cached capture values are dropped
                // so the next preview apply re-reads the camera's current values.
                if (!_inPreviewMode)
                    _captureSnapshotValid = false;
                if (Math.Abs(_currentBrightnessNormalized) > 0.0001)
                    await ApplyPreviewProfileAsync(ct).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 키에 해당하는 캐시된 촬영값을 반환한다.
        /// </summary>
        public string? GetOperatorCaptureValue(string key)
        {
            // Unknown keys, including KeyMode, return null.
            return key switch
            {
                KeyEc => _captureEcValue,
                KeyIso => _captureIsoValue,
                KeyAperture => _captureAvValue,
                KeyShutterSpeed => _captureTvValue,
                _ => null
            };
        }

        /// <summary>운영자가 적용한 설정값으로 촬영값 캐시를 갱신하고, 현재 전략의 키가 바뀌었으면 미리보기를 다시 적용한다.</summary>
        /// <param name="appliedValues">적용된 키→새 값 매핑.</param>
        /// <param name="failed">적용 실패 키 목록.</param>
        public void UpdateOperatorCaptureValues(IReadOnlyDictionary<string, string> appliedValues, IReadOnlyCollection<string> failed)
        {
            // The strategy is read from the camera before caching. Only keys present in
            // appliedValues and absent from failed replace their cache; for example, with strategy
            // Ec an applied Iso updates _captureIsoValue but triggers no reapply.
            var strategy = GetSwapStrategy();
            var ecApplied = appliedValues.TryGetValue(BrightnessSwapController.KeyEc, out var ev) &&
                            !failed.Contains(BrightnessSwapController.KeyEc);
            var isoApplied = appliedValues.TryGetValue(BrightnessSwapController.KeyIso, out var ioVal) &&
                             !failed.Contains(BrightnessSwapController.KeyIso);
            var avApplied = appliedValues.TryGetValue(BrightnessSwapController.KeyAperture, out var avVal) &&
                            !failed.Contains(BrightnessSwapController.KeyAperture);
            var tvApplied = appliedValues.TryGetValue(BrightnessSwapController.KeyShutterSpeed, out var tvVal) &&
                            !failed.Contains(BrightnessSwapController.KeyShutterSpeed);

            if (ecApplied) _captureEcValue = ev;
            if (isoApplied) _captureIsoValue = ioVal;
            if (avApplied) _captureAvValue = avVal;
            if (tvApplied) _captureTvValue = tvVal;
            // The reapply is fire-and-forget with no cancellation and goes through
            // ApplyPreviewProfileAsync, so it still waits for the lock and skips while capturing
            // or suspended.
            var strategyMatchesApplied = (strategy == SwapStrategy.Ec && ecApplied) ||
                                         (strategy == SwapStrategy.IsoAvTv && (isoApplied || avApplied || tvApplied));

            // 현재 전략의 키가 갱신됐고 밝기가 적용 중이면 새 촬영값 기준으로 미리보기를 다시 계산한다.
            if (strategyMatchesApplied && Math.Abs(_currentBrightnessNormalized) > 0.0001)
                _ = Task.Run(() => ApplyPreviewProfileAsync(CancellationToken.None));
        }

        public void OnBrightnessChanged(int brightness)
        {
            // The normalized value is stored even while suspended, so SetSuspendedAsync can
            // reapply it on resume.
            _currentBrightnessNormalized = Math.Clamp(brightness / 50.0, -1.0, 1.0);
            if (_suspended) return;

            // 이전 디바운스 예약을 취소하고 새 예약을 건다.
            try { _previewDebounceCts?.Cancel(); } catch { }
            // Each call replaces the previous debounce source, so a burst of slider moves spaced
            // under 250 ms ends in a single apply with the latest value; cancellation is swallowed
            // in the task.
            try { _previewDebounceCts?.Dispose(); } catch { }
            var debounceCts = new CancellationTokenSource();
            _previewDebounceCts = debounceCts;
            var ct = debounceCts.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(PreviewDebounceMs, ct).ConfigureAwait(false);
                    await ApplyPreviewProfileAsync(ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Debug.WriteLine($"[BRIGHT] BrightnessAttemptDebounce: {ex.Message}"); }
            });
        }

        /// <summary>
        /// 현재 밝기에 맞는 미리보기 값을 도출해 카메라에 적용한다.
        /// </summary>
        public async Task ApplyPreviewProfileAsync(CancellationToken ct)
        {
            Debug.WriteLine($"[BRIGHT] ApplyPreviewProfileAsync() 진입 — brightness={_currentBrightnessNormalized}, capturing={_captureInFlight}, suspended={_suspended}");
            // Checked before waiting, so a preview requested during a countdown is dropped rather
            // than queued; OnCaptureCompletedAsync reapplies afterwards.
            if (_captureInFlight)
            {
                Debug.WriteLine("[BRIGHT] SKIP — 촬영 중");
                return;
            }
            if (_suspended) { Debug.WriteLine("[BRIGHT] SKIP — 일시정지"); return; }

            // 카메라 준비 대기는 _previewProfileLock 밖에서 수행해 카운트다운 복원을 막지 않는다.
            await _accessor.WaitUntilReadyAsync(ct).ConfigureAwait(false);

            // The semaphore is not reentrant, so code that already holds it calls
            // ApplyPreviewCoreAsync directly instead of this method.
            await _previewProfileLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                await ApplyPreviewCoreAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _previewProfileLock.Release();
            }
        }

        private async Task ApplyPreviewCoreAsync(CancellationToken ct)
        {
            // The gate and suspend checks repeat here because either flag can change while waiting
            // for readiness and the lock.
            if (_captureInFlight) return;
            if (_suspended) return;

            // If recovery could not read the camera yet, nothing is written, so a persisted
            // leftover record is never overwritten by a fresh preview.
            RecoverLeftoverCore();
            if (!_recoveryDone) return;

            var strategy = GetSwapStrategy();
            if (strategy == SwapStrategy.None) return;

            // 미리보기 중 전략이 바뀌었으면 이전 전략의 키를 먼저 촬영값으로 복원하고 다시 스냅샷한다.
            if (_inPreviewMode && _lastAppliedStrategy is not SwapStrategy.None && _lastAppliedStrategy != strategy)
            {
                // Example: preview was applied with Ec, then the camera switches to manual and the
                // strategy becomes IsoAvTv. EC is restored first and the snapshot invalidated, so
                // ISO, Av and Tv capture values are re-read from the restored camera.
                BrightLog($"StrategyChangedInPreviewMode — previousStrategy={_lastAppliedStrategy}, newStrategy={strategy}");
                await ApplyCaptureCoreAsync(ct).ConfigureAwait(false);
                _captureSnapshotValid = false;
            }

            // 밝기 중립(0) → 촬영값으로 복귀. 복원이 완료되면 다음 적용 시 새로 스냅샷한다.
            if (Math.Abs(_currentBrightnessNormalized) < 0.0001)
            {
                // ApplyCaptureCoreAsync returns true when nothing was left to write or its write
                // reported no changed properties; only then, or when no preview was active, is the
                // snapshot dropped.
                if (!_inPreviewMode || await ApplyCaptureCoreAsync(ct).ConfigureAwait(false))
                    _captureSnapshotValid = false;
                return;
            }

            // A snapshot is taken only when invalid, so repeated slider moves keep deriving from
            // the same capture values rather than from preview values already written to the
            // camera.
            if (!_captureSnapshotValid)
            {
                _captureEcValue = _accessor.GetSnapshot(KeyEc).Value;
                _captureIsoValue = _accessor.GetSnapshot(KeyIso).Value;
                _captureAvValue = _accessor.GetSnapshot(KeyAperture).Value;
                _captureTvValue = _accessor.GetSnapshot(KeyShutterSpeed).Value;
                _captureSnapshotValid = true;
            }

            var changes = new Dictionary<string, string>();

            if (strategy == SwapStrategy.Ec)
            {
                TryAddPreview(changes, KeyEc, _captureEcValue, higherIdxIsBrighter: true);
            }
            else
            {
                // Aperture passes false so brightening moves toward lower indices, which after the
                // ascending f-number sort on non-Windows platforms means wider apertures; the
                // shutter direction comes from the accessor.
                TryAddPreview(changes, KeyIso, _captureIsoValue, higherIdxIsBrighter: true);
                TryAddPreview(changes, KeyAperture, _captureAvValue, higherIdxIsBrighter: false);
                TryAddPreview(changes, KeyShutterSpeed, _captureTvValue, higherIdxIsBrighter: _accessor.IsShutterSpeedHigherIdxBrighter);
            }

            // Preview mode is marked even when no change was needed, so a later neutral slider or
            // countdown still runs the restore path.
            _inPreviewMode = true;
            _lastAppliedStrategy = strategy;
            if (changes.Count == 0)
            {
                BrightLog($"APPLY_PREVIEW strategy={strategy} — 설정 변경 0건");
                // SaveState compares capture values with the camera's current values and persists
                // a record only if some key differs; otherwise it clears the stored record.
                SaveState(strategy);
                return;
            }

            BrightLog($"PROFILE_APPLY strategy={strategy}, targetCount={changes.Count}");
            var changedProps = await _accessor.SetPropertiesAsync(changes, ct).ConfigureAwait(false);
            BrightLog($"PROFILE_APPLY result=[{string.Join(",", changedProps)}]");
            SaveState(strategy);

            // Callback exceptions are swallowed so a listener failure does not escape before the
            // caller releases the lock.
            try { _onSettingsChanged?.Invoke(); } catch { }
        }

        /// <summary>촬영값으로 복원한다(카메라 준비 대기 후 잠금 안에서 수행).</summary>
        public async Task ApplyCaptureProfileAsync(CancellationToken ct)
        {
            await _accessor.WaitUntilReadyAsync(ct).ConfigureAwait(false);
            await _previewProfileLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                await ApplyCaptureCoreAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _previewProfileLock.Release();
            }
        }

        /// <summary>마지막으로 적용한 전략(없으면 현재 전략)의 키를 촬영값으로 되돌린다.
        /// 되돌릴 키가 없거나 쓰기 결과가 비어 있으면 미리보기 상태를 해제하고 저장된 우회 상태를 지운다.</summary>
        private async Task<bool> ApplyCaptureCoreAsync(CancellationToken ct)
        {
            RecoverLeftoverCore();
            // While recovery is still pending, the restore reports true without writing and leaves
            // any persisted record for the next attempt.
            if (!_recoveryDone) return true;

            // Restoring uses the strategy that wrote the preview values so the same keys are put
            // back, even if the camera state now implies another strategy.
            var strategy = _lastAppliedStrategy != SwapStrategy.None ? _lastAppliedStrategy : GetSwapStrategy();
            if (strategy == SwapStrategy.None)
            {
                BrightLog("APPLY_CAPTURE strategy=None — 상대 노출 설정을 제공하지 않는 테마");
                _inPreviewMode = false;
                return true;
            }

            var changes = new Dictionary<string, string>();
            if (strategy == SwapStrategy.Ec)
            {
                TryAddRestore(changes, KeyEc, _captureEcValue);
            }
            else
            {
                TryAddRestore(changes, KeyIso, _captureIsoValue);
                TryAddRestore(changes, KeyAperture, _captureAvValue);
                TryAddRestore(changes, KeyShutterSpeed, _captureTvValue);
            }

            // No key needs restoring, because the caches are empty or the camera already holds the
            // capture values, so the swap ends and the stored record is cleared.
            if (changes.Count == 0)
            {
                _inPreviewMode = false;
                _lastAppliedStrategy = SwapStrategy.None;
                SafeSave(null);
                return true;
            }

            BrightLog($"APPLY_CAPTURE strategy={strategy}, targetCount={changes.Count}");
            var result = await _accessor.SetPropertiesAsync(changes, ct).ConfigureAwait(false);
            // An empty result clears preview state and the record; otherwise SaveState rewrites
            // the record from the camera's current values, which removes it if every key now
            // matches its capture value.
            if (result.Count == 0)
            {
                _inPreviewMode = false;
                _lastAppliedStrategy = SwapStrategy.None;
                SafeSave(null);
            }
            else
            {
                SaveState(strategy);
            }

            try { _onSettingsChanged?.Invoke(); } catch { }
            // True only when the write reported no changed properties; callers use true to drop
            // the capture snapshot.
            return result.Count == 0;
        }

        /// <summary>
        /// 크래시 후 재시작 시 방치된 우회 설정을 복원하고(프로세스당 1회), 현재 밝기/일시정지 상태에 맞게
        /// 촬영값 복귀 또는 미리보기 적용을 이어서 수행한다.
        /// </summary>
        public async Task EnsureRecoveredAsync(CancellationToken ct)
        {
            // Once recovery has completed in this process, this returns without waiting for the
            // camera.
            if (_recoveryDone) return;
            await _accessor.WaitUntilReadyAsync(ct).ConfigureAwait(false);
            await _previewProfileLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                RecoverLeftoverCore();
                if (!_recoveryDone) return;
                // After recovery, a suspended controller or neutral slider gets capture values
                // back if recovery left it in preview mode, while a nonzero slider applies preview
                // only if recovery did not already set preview mode.
                if (_suspended || Math.Abs(_currentBrightnessNormalized) < 0.0001)
                {
                    if (_inPreviewMode) await ApplyCaptureCoreAsync(ct).ConfigureAwait(false);
                }
                else if (!_inPreviewMode)
                    await ApplyPreviewCoreAsync(ct).ConfigureAwait(false);
            }
            finally
            {
                _previewProfileLock.Release();
            }
        }

        /// <summary>
        /// 저장된 우회 상태를 읽어, 카메라 현재값이 우회로 쓴 값과 같은 키는 저장된 촬영값을 채택하고,
        /// 다른 키는 운영자 직접 변경으로 보고 카메라 현재값을 촬영값으로 삼는다.
        /// 모든 키가 직접 변경이거나 전략이 유효하지 않으면 우회 상태를 폐기한다.
        /// 카메라 값을 읽지 못하면 다음 호출에서 재시도한다.
        /// </summary>
        private void RecoverLeftoverCore()
        {
            Debug.WriteLine("[BRIGHT] RecoverLeftoverAsync() 진입");
            // Every locked path calls this first, so it acts as a lazy one-time initializer; once
            // _recoveryDone is set it only logs.
            if (_recoveryDone) { BrightLog($"RecoverLeftoverAsync() BR=state PROC=done(skip) capture=Ec={_captureEcValue ?? "?"} Iso={_captureIsoValue ?? "?"} Av={_captureAvValue ?? "?"} Tv={_captureTvValue ?? "?"} snapshot_valid={_captureSnapshotValid} inPreview={_inPreviewMode}"); return; }
            if (_store is null)
            {
                BrightLog($"RecoverLeftoverAsync() BR=state PROC=done(no-store) capture=Ec={_captureEcValue ?? "?"} Iso={_captureIsoValue ?? "?"} Av={_captureAvValue ?? "?"} Tv={_captureTvValue ?? "?"} snapshot_valid={_captureSnapshotValid} inPreview={_inPreviewMode}");
                // With no store nothing can be recovered or persisted, so recovery counts as
                // complete.
                _recoveryDone = true;
                return;
            }

            PreviewSwapState? state;
            // A failing load is treated like an absent record, so recovery completes instead of
            // retrying on every call.
            try { state = _store.Load(); }
            catch (Exception ex) { BrightLog($"SWAP_RECOVER load exception=[{ex.Message}]"); state = null; }
            // Matches both a null state and a record whose Written map is empty.
            if (state?.Written.Count is not > 0)
            {
                BrightLog($"RecoverLeftover BR=state PROC=none(정상·우회 꺼짐) capture=Ec={_captureEcValue ?? "?"} Iso={_captureIsoValue ?? "?"} Av={_captureAvValue ?? "?"} Tv={_captureTvValue ?? "?"} snapshot_valid={_captureSnapshotValid} inPreview={_inPreviewMode}");
                _recoveryDone = true;
                return;
            }

            // 저장된 우회 상태가 있을 때만 카메라 현재값을 읽는다.
            var camera = new Dictionary<string, string>();
            foreach (var key in state.Written.Keys)
            {
                // Only keys in the record are read. If any one reads back empty, the method
                // returns before marking recovery done, every caller then skips its write, and the
                // record survives until a later call can read all keys.
                var cur = _accessor.GetSnapshot(key).Value;
                if (string.IsNullOrEmpty(cur))
                {
                    Debug.WriteLine($"[BRIGHT] RecoverLeftoverAsync() SKIP — camera current empty for {key}");
                    return; // 카메라 일시 무응답 — 우회 상태 유지하고 재시도는 다음 호출
                }
                camera[key] = cur;
            }

            // Marked done before the decision below, so SafeSave in the discard branch and in
            // later writes is allowed to reach the store.
            _recoveryDone = true;

            BrightLog($"SWAP_RECOVER camera={Describe(camera)} written={Describe(state.Written)}");

            var initial = new Dictionary<string, string>();
            var manualKeys = new List<string>();
            foreach (var kv in state.Written)
            {
                // A key whose camera value still equals the written preview value gets its saved
                // capture value back; otherwise the camera value becomes the capture value.
                // Example: written Iso 1600 with saved capture 200 yields 200 if the camera shows
                // 1600, but marks Iso manual and yields 400 if it shows 400.
                if (string.Equals(camera[kv.Key], kv.Value, StringComparison.Ordinal)
                    && state.Capture.TryGetValue(kv.Key, out var init))
                {
                    BrightLog($"SWAP_RECOVERED driver=[{kv.Key} {kv.Value}→{init}]");
                    initial[kv.Key] = init;
                }
                else
                {
                    initial[kv.Key] = camera[kv.Key];
                    manualKeys.Add(kv.Key);
                }
            }

            // 모든 키가 운영자 직접 변경이거나 저장된 전략이 유효하지 않으면 우회 상태를 폐기한다.
            if (manualKeys.Count == state.Written.Count ||
                !Enum.TryParse<SwapStrategy>(state.Strategy, out var strategy) ||
                strategy == SwapStrategy.None)
            {
                // Discarding clears the stored record and leaves the caches and preview flags
                // unchanged.
                Debug.WriteLine($"[BRIGHT] RecoverLeftoverAsync() PROC=discard (all manual or strategy invalid/none) — inPreviewMode={_inPreviewMode}");
                SafeSave(null);
                try { _onLeftoverHandled?.Invoke("discarded", $"camera={Describe(camera)} written={Describe(state.Written)}"); } catch { }
                return;
            }

            // Keys missing from the record become null here, so a record written by the Ec
            // strategy clears the ISO, Av and Tv caches.
            _captureEcValue = initial.GetValueOrDefault(KeyEc);
            _captureIsoValue = initial.GetValueOrDefault(KeyIso);
            _captureAvValue = initial.GetValueOrDefault(KeyAperture);
            _captureTvValue = initial.GetValueOrDefault(KeyShutterSpeed);
            _captureSnapshotValid = true;
            // Marking preview mode with the saved strategy makes the next restore write these
            // capture values back over any preview values still on the camera.
            _inPreviewMode = true;
            _lastAppliedStrategy = strategy;

            var caseName = manualKeys.Count == 0 ? "adopted" : "adopted_partial";
            try { _onLeftoverHandled?.Invoke(caseName, $"operator={Describe(initial)} written={Describe(state.Written)} manual={string.Join(",", manualKeys)}"); } catch { }
        }

        private void SaveState(SwapStrategy strategy)
        {
            if (_store is null) return;

            // Only the keys of the given strategy are recorded, and a key is recorded only when
            // both its cached capture value and its camera value are non-empty.
            string[] config;
            if (strategy == SwapStrategy.Ec)
                config = new[] { KeyEc };
            else
                config = new[] { KeyIso, KeyAperture, KeyShutterSpeed };

            var state = new PreviewSwapState
            {
                Strategy = strategy.ToString(),
                SavedAtUtc = DateTime.UtcNow
            };

            var differs = false;
            foreach (var key in config)
            {
                var capture = GetOperatorCaptureValue(key);
                var written = _accessor.GetSnapshot(key).Value;
                if (!string.IsNullOrEmpty(capture) && !string.IsNullOrEmpty(written))
                {
                    state.Capture[key] = capture;
                    state.Written[key] = written;
                    // 촬영값과 카메라 현재값이 하나라도 다를 때만 우회 상태로 저장한다.
                    if (!string.Equals(capture, written, StringComparison.Ordinal)) differs = true;
                }
            }

            // Example: capture Iso 200 against camera Iso 800 saves the record, while matching
            // values on every recorded key save null and clear any earlier record.
            SafeSave(differs ? state : null);
        }

        private void SafeSave(PreviewSwapState? state)
        {
            if (_store is null) return;
            // Writes are refused until recovery has finished so an unread leftover record is not
            // replaced; store exceptions are logged and swallowed.
            if (!_recoveryDone) return;
            try { _store.Save(state); }
            catch (Exception ex) { BrightLog($"SWAP_STATE_SAVE_ERR state={(state is null ? "null" : "save")} ex=[{ex.Message}]"); }
        }

        private static string Describe(IReadOnlyDictionary<string, string> values)
            => string.Join(" ", values.Select(kv => $"{kv.Key}={kv.Value}"));

        /// <summary>
        /// The Conditional attributes drop calls, including evaluation of their interpolated
        /// arguments, unless DEBUG or DEVICELOG is defined.
        /// </summary>
        [Conditional("DEBUG"), Conditional("DEVICELOG")]
        private static void BrightLog(string message) => Trace.WriteLine(message);

        public Task OnCountdownStartedAsync(TimeSpan countdown, CancellationToken ct = default)
        {
            // 이전 복원 예약을 취소한다.
            try { _captureSwapScheduleCts?.Cancel(); } catch { }
            try { _captureSwapScheduleCts?.Dispose(); } catch { }

            // The gate is armed for every countdown, even with no active preview, so slider and
            // settings changes are ignored until capture completes or the watchdog clears it.
            ArmCaptureInFlightGate();

            if (!_inPreviewMode)
            {
                return Task.CompletedTask;
            }

            // Example: a 3 s countdown with capturePreSwapMs 800 waits 2200 ms before restoring; a
            // pre-swap of 3000 ms or more gives 0 and restores at once, and a negative countdown
            // counts as 0.
            var countdownMs = (int)Math.Max(0, countdown.TotalMilliseconds);
            var delayMs = Math.Max(0, countdownMs - _capturePreSwapMs);
            // Linked to the caller's token, so the caller, a newer countdown or a capture
            // completion can each cancel the pending restore.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            _captureSwapScheduleCts = cts;
            var token = cts.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    if (delayMs > 0)
                        await Task.Delay(delayMs, token).ConfigureAwait(false);
                    await ApplyCaptureProfileAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Debug.WriteLine($"[BRIGHT] BrightnessAttemptScheduled: {ex.Message}"); }
            });
            return Task.CompletedTask;
        }

        public async Task OnCaptureCompletedAsync(CancellationToken ct = default)
        {
            // The gate must be cleared before reapplying, since ApplyPreviewProfileAsync returns
            // early while _captureInFlight is set.
            try { _captureSwapScheduleCts?.Cancel(); } catch { }
            try { _captureInFlightWatchdogCts?.Cancel(); } catch { }
            _captureInFlight = false;
            // With a neutral slider, the capture values stay on the camera after the shot.
            if (Math.Abs(_currentBrightnessNormalized) < 0.0001) return;
            await ApplyPreviewProfileAsync(ct).ConfigureAwait(false);
        }

        /// <summary>설정 변경 통지 — 디바운스 후 전략이 바뀌었으면 밝기에 따라 미리보기를 다시 적용하거나 촬영값으로 복원한다.</summary>
        public void OnSettingsChanged()
        {
            if (_captureInFlight)
            {
                Debug.WriteLine("[BRIGHT] OnSettingsChanged → SKIP (촬영 중)");
                return;
            }
            if (_suspended) { Debug.WriteLine("[BRIGHT] OnSettingsChanged → SKIP (일시정지)"); return; }
            // Nothing to reconsider when the slider is neutral and no strategy has been applied.
            if (Math.Abs(_currentBrightnessNormalized) < 0.0001 && _lastAppliedStrategy == SwapStrategy.None) return;

            try { _strategyReapplyCts?.Cancel(); } catch { }
            try { _strategyReapplyCts?.Dispose(); } catch { }
            var cts = new CancellationTokenSource();
            _strategyReapplyCts = cts;
            var token = cts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(StrategyReapplyDebounceMs, token).ConfigureAwait(false);
                    // Only a strategy change seen after the 500 ms debounce triggers work; for
                    // example, with EC and ISO available and PrefersEcInManualMode off, switching
                    // the mode to M moves from Ec to IsoAvTv and reapplies preview on the new
                    // keys.
                    if (GetSwapStrategy() == _lastAppliedStrategy) return;

                    if (Math.Abs(_currentBrightnessNormalized) > 0.0001)
                        await ApplyPreviewProfileAsync(token).ConfigureAwait(false);
                    else
                        await ApplyCaptureProfileAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Debug.WriteLine($"[BRIGHT] BrightnessAttemptSettingsChanged: {ex.Message}"); }
            });
        }

        private void ArmCaptureInFlightGate()
        {
            // Each arm replaces the previous watchdog, so the 30 s timeout counts from the latest
            // countdown.
            _captureInFlight = true;
            try { _captureInFlightWatchdogCts?.Cancel(); } catch { }
            try { _captureInFlightWatchdogCts?.Dispose(); } catch { }
            var cts = new CancellationTokenSource();
            _captureInFlightWatchdogCts = cts;
            var wtoken = cts.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(CaptureInFlightWatchdogMs, wtoken).ConfigureAwait(false);
                    // If the completion event never arrives, the gate is cleared after 30 s, but
                    // preview is not reapplied until the next slider, settings or completion
                    // event.
                    if (_captureInFlight)
                    {
                        Debug.WriteLine("[BRIGHT] CaptureInFlightGate WATCHDOG FIRED — 카운트다운/결과 이벤트 누락 — 게이트 강제 해제");
                        _captureInFlight = false;
                    }
                }
                catch (OperationCanceledException) { }
            });
        }

        /// <summary>
        /// 현재 카메라 상태로 교체 전략을 정한다. Manual 모드(Ec 우선 카메라 제외)에서 ISO를 쓸 수 있으면 IsoAvTv,
        /// 그 외에는 Ec를 쓸 수 있으면 Ec, 아니면 ISO 가능 시 IsoAvTv, 모두 불가하면 None.
        /// </summary>
        private SwapStrategy GetSwapStrategy()
        {
            var ec = _accessor.GetSnapshot(KeyEc);
            var iso = _accessor.GetSnapshot(KeyIso);
            // With PrefersEcInManualMode set the mode is never read, so EC wins whenever it is
            // available; otherwise mode M or Manual, in any case, selects IsoAvTv if ISO is
            // enabled with a non-empty list.
            if (!_accessor.PrefersEcInManualMode)
            {
                var mode = _accessor.GetSnapshot(KeyMode);
                if (!string.IsNullOrEmpty(mode.Value)
                    && (mode.Value.Equals("M", StringComparison.OrdinalIgnoreCase) || mode.Value.Equals("Manual", StringComparison.OrdinalIgnoreCase))
                    && iso.IsEnabled && iso.Values.Count > 0)
                    return SwapStrategy.IsoAvTv;
            }
            if (ec.IsEnabled && ec.Values.Count > 0)
                return SwapStrategy.Ec;
            if (iso.IsEnabled && iso.Values.Count > 0)
                return SwapStrategy.IsoAvTv;
            return SwapStrategy.None;
        }

        /// <summary>촬영값과 밝기로 미리보기 값을 도출해, 카메라 현재값과 다르면 변경 목록에 추가한다.</summary>
        private void TryAddPreview(Dictionary<string, string> changes, string key, string? captureVal, bool higherIdxIsBrighter)
        {
            // Skipped when no capture value is known, the camera lists no values, or filtering
            // leaves none.
            if (string.IsNullOrEmpty(captureVal)) return;
            var snapshot = _accessor.GetSnapshot(key);
            if (snapshot.Values.Count == 0) return;
            var safeValues = BuildSafeValueList(snapshot.Values, captureVal, key);
            if (safeValues.Count == 0) return;
            var preview = ResolvePreviewValue(captureVal, safeValues, _currentBrightnessNormalized, higherIdxIsBrighter);
            if (string.IsNullOrEmpty(preview)) return;
            // No write is queued if the camera already shows the derived value, so an unchanged
            // slider produces an empty change set.
            if (string.Equals(preview, snapshot.Value, StringComparison.Ordinal)) return;
            changes[key] = preview;
        }

        /// <summary>카메라 현재값이 촬영값과 다르고 촬영값이 허용 목록에 있으면 복원 대상으로 추가한다.</summary>
        private void TryAddRestore(Dictionary<string, string> changes, string key, string? captureVal)
        {
            if (string.IsNullOrEmpty(captureVal)) return;
            var snapshot = _accessor.GetSnapshot(key);
            if (string.Equals(captureVal, snapshot.Value, StringComparison.Ordinal)) return;
            // An empty allowed list does not block the restore; a non-empty list that lacks the
            // capture value does.
            if (snapshot.Values.Count > 0 && !snapshot.Values.Contains(captureVal)) return;
            changes[key] = captureVal;
        }

        /// <summary>
        /// 밝기 정규화값(-1.0 ~ +1.0)으로 촬영값 위치에서 목록 끝 방향으로 이동한 미리보기 값을 도출한다.
        /// 밝게 할 때 높은 인덱스가 더 밝으면 higherIdxIsBrighter=true(ISO/EC), Av는 false.
        /// 음수(밝기-)는 방향이 반대. 이미 끝이거나 촬영값이 목록에 없으면 촬영값을 그대로 반환한다.
        /// </summary>
        public static string? ResolvePreviewValue(string? captureValue, IReadOnlyList<string> values,
                                                  double normalized, bool higherIdxIsBrighter)
        {
            // Null only for a null or empty list; a capture value that is not in the list comes
            // back unchanged.
            if (values is null || values.Count == 0) return null;
            if (Math.Abs(normalized) < 0.0001) return captureValue;

            var currentIndex = -1;
            for (int i = 0; i < values.Count; i++)
            {
                if (string.Equals(values[i], captureValue, StringComparison.Ordinal)) { currentIndex = i; break; }
            }
            if (currentIndex < 0) return captureValue;

            var n = values.Count - 1;
            // Amplitude 0.0 ~ 1.0 mapped linearly to array steps
            var amplitude = Math.Min(Math.Abs(normalized), 1.0);

            int targetIdx;
            // Steps move up the list when the sign of brightening matches higherIdxIsBrighter,
            // otherwise down. Example: 7 values (n=6), capture at index 2, higherIdxIsBrighter
            // true; normalized 0.5 gives distUp 4, floor(2)=2, index 4; normalized -0.5 gives
            // distDown 2, floor(1)=1, index 1.
            if ((normalized > 0.0) == higherIdxIsBrighter)
            {
                if (currentIndex >= n) return captureValue;
                var distUp = (double)(n - currentIndex);
                // Amplitude 1.0 reaches the list end exactly, while floor lets small amplitudes
                // yield zero steps; amplitude 0.1 with 4 steps left gives floor(0.4)=0 and returns
                // the capture value.
                targetIdx = currentIndex + (int)Math.Floor(distUp * amplitude);
            }
            else
            {
                if (currentIndex <= 0) return captureValue;
                var distDown = (double)currentIndex;
                targetIdx = currentIndex - (int)Math.Floor(distDown * amplitude);
            }
            targetIdx = Math.Max(0, Math.Min(n, targetIdx));
            return values[targetIdx];
        }

        /// <summary>
        /// 미리보기 후보 목록을 만든다. 촬영값은 항상 포함하고, 비어 있거나 숫자가 아닌 특수값(Auto, Bulb 등)은 제외하며,
        /// 셔터 속도는 MaxPreviewExposureSeconds보다 긴 값을 제외한다. Windows가 아닌 플랫폼에서는 값 크기 순으로 정렬한다.
        /// </summary>
        public static List<string> BuildSafeValueList(IReadOnlyList<string> values, string? captureVal, string propertyKey)
        {
            var result = new List<string>();
            if (values is null || values.Count == 0) return result;

            foreach (var value in values)
            {
                if (string.IsNullOrEmpty(value)) continue;
                // The capture value is kept even if it is special or a long exposure, so
                // ResolvePreviewValue can still find its index.
                if (string.Equals(value, captureVal, StringComparison.Ordinal))
                {
                    result.Add(value);
                    continue;
                }
                // Values led by a letter, such as Auto, are dropped, except f/ followed by a
                // digit.
                if (IsSpecialNonNumeric(value)) continue;
                if (string.Equals(propertyKey, KeyShutterSpeed, StringComparison.Ordinal))
                {
                    var seconds = ParseShutterSpeedSeconds(value);
                    // Example: 1/30 is 0.033 s and stays, while 1/8 is 0.125 s, above 1/15 (about
                    // 0.067), and is dropped; unparseable values give NaN and are kept.
                    if (!double.IsNaN(seconds) && seconds > MaxPreviewExposureSeconds) continue;
                }
                result.Add(value);
            }

            // On Windows the accessor's order is kept as given; elsewhere each list is sorted
            // ascending by its parsed number, so the index direction rules rely on ascending order
            // there.
            if (!OperatingSystem.IsWindows())
            {
                if (string.Equals(propertyKey, KeyEc, StringComparison.Ordinal))
                {
                    result.Sort((x, y) => ParseEcEv(x).CompareTo(ParseEcEv(y)));
                }
                else if (string.Equals(propertyKey, KeyIso, StringComparison.Ordinal))
                {
                    result.Sort((x, y) => ParseIsoNumeric(x).CompareTo(ParseIsoNumeric(y)));
                }
                else if (string.Equals(propertyKey, KeyAperture, StringComparison.Ordinal))
                {
                    result.Sort((x, y) => ParseApertureFNumber(x).CompareTo(ParseApertureFNumber(y)));
                }
                else if (string.Equals(propertyKey, KeyShutterSpeed, StringComparison.Ordinal))
                {
                    result.Sort((x, y) =>
                    {
                        var sx = ParseShutterSpeedSeconds(x);
                        var sy = ParseShutterSpeedSeconds(y);
                        // Unparseable shutter strings sort last.
                        if (double.IsNaN(sx)) sx = double.MaxValue;
                        if (double.IsNaN(sy)) sy = double.MaxValue;
                        return sx.CompareTo(sy);
                    });
                }
            }

            return result;
        }

        private static bool IsSpecialNonNumeric(string v)
        {
            if (string.IsNullOrWhiteSpace(v)) return true;
            // The first character decides: a digit, sign or dot counts as numeric, so +1/3 and 0.5
            // pass while F2.8 does not.
            var first = v[0];
            if (char.IsDigit(first) || first == '+' || first == '-' || first == '.') return false;
            if (first == 'f' || first == 'F')
            {
                if (v.Length >= 3 && v[1] == '/' && char.IsDigit(v[2])) return false;
            }
            return true;
        }

        private static double ParseIsoNumeric(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return double.MaxValue;
            // Unparseable ISO strings map to double.MaxValue and sort last.
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var iso))
                return iso;
            return double.MaxValue;
        }

        private static double ParseApertureFNumber(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return double.MaxValue;
            var text = s.Trim();
            // f/2.8 parses to 2.8, while a bare f/ keeps its prefix, fails to parse and maps to
            // double.MaxValue.
            if (text.StartsWith("f/", StringComparison.OrdinalIgnoreCase) || text.StartsWith("F/"))
            {
                if (text.Length > 2) text = text.Substring(2);
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var fNumber))
                return fNumber;
            return double.MaxValue;
        }

        private static double ParseEcEv(string s)
        {
            // Empty or unparseable EC text maps to 0.0, so it sorts with the zero step rather than
            // at either end.
            if (string.IsNullOrWhiteSpace(s)) return 0.0;
            var text = s.Trim();
            var sign = 1.0;
            if (text.StartsWith("+"))
            {
                text = text.Substring(1);
            }
            else if (text.StartsWith("-"))
            {
                sign = -1.0;
                text = text.Substring(1);
            }
            if (string.IsNullOrEmpty(text)) return 0.0;

            var culture = CultureInfo.InvariantCulture;
            var spaceIdx = text.IndexOf(' ');
            // Example: -1 1/3 gives sign -1, whole 1 and fraction 1/3, so -1.333; a malformed
            // fraction leaves just the signed whole part.
            if (spaceIdx > 0)
            {
                // "1 1/3" 형식: 정수부 + 분수부
                if (!double.TryParse(text.Substring(0, spaceIdx), NumberStyles.Float, culture, out var whole))
                    whole = 0.0;
                var fraction = text.Substring(spaceIdx + 1);
                var fracSlash = fraction.IndexOf('/');
                if (fracSlash > 0
                    && double.TryParse(fraction.Substring(0, fracSlash), NumberStyles.Float, culture, out var fracNum)
                    && double.TryParse(fraction.Substring(fracSlash + 1), NumberStyles.Float, culture, out var fracDen)
                    && fracDen > 0.0)
                    return sign * (whole + fracNum / fracDen);
                return sign * whole;
            }

            var slashIdx = text.IndexOf('/');
            // Example: +2/3 gives 0.667, while -0.7 has no slash and comes out as -0.7 through the
            // plain parse below.
            if (slashIdx > 0
                && double.TryParse(text.Substring(0, slashIdx), NumberStyles.Float, culture, out var num)
                && double.TryParse(text.Substring(slashIdx + 1), NumberStyles.Float, culture, out var den)
                && den > 0.0)
                return sign * (num / den);

            if (double.TryParse(text, NumberStyles.Float, culture, out var plain))
                return sign * plain;
            return 0.0;
        }

        /// <summary>셔터 속도 문자열("1/125", "2\"", "0.5s" 등)을 초 단위로 변환한다. 변환 불가 시 NaN.</summary>
        public static double ParseShutterSpeedSeconds(string? tv)
        {
            if (string.IsNullOrEmpty(tv)) return double.NaN;
            // TrimEnd removes any run of trailing quote, apostrophe or s characters, so 2" gives
            // 2, 0.5s gives 0.5 and 1/125 gives 0.008; a zero or negative denominator or an extra
            // slash returns NaN.
            var text = tv.Trim().TrimEnd('"', '\'', 's');
            if (text.Contains('/'))
            {
                var parts = text.Split('/');
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var num)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var den)
                    && den > 0.0)
                    return num / den;
                return double.NaN;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                return seconds;
            return double.NaN;
        }
    }
}
