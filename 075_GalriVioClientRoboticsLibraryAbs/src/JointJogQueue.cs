/*
 * Merges rapid single-joint jog taps into one background worker that drives the robot through the
 * supplied move delegate. JogAsync folds each tap into the pending target under the shared lock
 * and starts a worker only when none is usable. The worker keeps sending the latest target and
 * speed until nothing new remains. Cancel clears the target and cancels the worker's token.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Eklem tıklarını sıraya alır. Burada tek bir izleyici var; sıraya gelen tıklar birbirine
/// biniyor. Yalnız son yazılan hedef gidiyor.
/// </summary>
public sealed class JointJogQueue
{
    private readonly RobotKinematicsProfile _profile;
    private readonly Func<double[]> _currentJoints;
    private readonly Func<double[], int, CancellationToken, Task> _moveTo;
    private readonly object _lock = new();
    private double[]? _target;
    private int _speed = 15;
    private Task<double[]>? _worker;
    private bool _exiting;
    private CancellationTokenSource? _cts;

    public JointJogQueue(RobotKinematicsProfile profile, Func<double[]> currentJoints,
        Func<double[], int, CancellationToken, Task> moveTo)
    {
        _profile = profile ?? throw new ArgumentNullException(nameof(profile));
        _currentJoints = currentJoints ?? throw new ArgumentNullException(nameof(currentJoints));
        _moveTo = moveTo ?? throw new ArgumentNullException(nameof(moveTo));
    }

    /// <summary>
    /// Tıkı sıraya verir; izleyici bitince tamamlanan, beklenebilir bir görev döner.
    /// </summary>
    public Task<double[]> JogAsync(int jointIndex, double deltaDeg, int speedPercent,
        CancellationToken cancellationToken = default)
    {
        lock (_lock)
        {
            // Building on the pending target rather than the live joints makes quick taps add up:
            // with joint 1 at 10° and two +5° taps before the worker reads, the target becomes 20°
            // and only 20° is sent.
            var basis = _target ?? _currentJoints();
            var next = (double[])basis.Clone();
            next[jointIndex] = _profile.ClampJoint(jointIndex, next[jointIndex] + deltaDeg);
            _target = next;
            _speed = Math.Max(1, Math.Min(100, speedPercent));
            // The _exiting check matters because a worker that has found nothing new may not have
            // completed yet; attaching to it would leave this new target unsent.
            if (_worker is null || _worker.IsCompleted || _exiting)
            {
                _exiting = false;
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                _worker = Task.Run(() => LoopAsync(token));
            }
            return WaitAsync(_worker, cancellationToken);
        }
    }

    public Task? Cancel()
    {
        lock (_lock)
        {
            _target = null;
            _cts?.Cancel();
            return _worker;
        }
    }

    private static async Task<double[]> WaitAsync(Task<double[]> worker, CancellationToken cancellationToken)
    {
        // Without a cancellable token the caller simply awaits the worker; otherwise cancelling
        // ends only this caller's wait, and the worker keeps moving.
        if (!cancellationToken.CanBeCanceled) return await worker.ConfigureAwait(false);
        var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var registration = cancellationToken.Register(() => cancelled.TrySetResult(true));
        if (!ReferenceEquals(await Task.WhenAny(worker, cancelled.Task).ConfigureAwait(false), worker))
            throw new OperationCanceledException(cancellationToken);
        return await worker.ConfigureAwait(false);
    }

    private async Task<double[]> LoopAsync(CancellationToken token)
    {
        double[]? sent = null;
        while (true)
        {
            double[] target;
            int speed;
            lock (_lock)
            {
                // Exits when Cancel cleared the target or when no new tap arrived during the last
                // move, returning the last sent joints, or the live joints if nothing was sent.
                if (_target is null || (sent is not null && _target.SequenceEqual(sent)))
                {
                    _target = null;
                    _exiting = true;
                    return sent ?? _currentJoints();
                }
                target = (double[])_target.Clone();
                speed = _speed;
            }
            try
            {
                token.ThrowIfCancellationRequested();
                await _moveTo(target, speed, token).ConfigureAwait(false);
            }
            catch
            {
                // Any failure, including cancellation, drops the pending target and marks the
                // worker as exiting, so the next jog starts a fresh worker from the live joints.
                lock (_lock) { _target = null; _exiting = true; }
                throw;
            }
            sent = target;
        }
    }
}
