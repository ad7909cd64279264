#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;

/// <summary>
/// KUKA iiwa 14 robot hizmeti.
/// Protokol bilinçli olarak tek yönlüdür: hareket ve boşta komutları UDP üzerinden gönderilir, robot yalnızca
/// bir onay (ACK) datagramı döner; eklem kontrolü ve eklem geri beslemesi yoktur.
/// </summary>
public sealed class KukaIiwaService : IRobotService, IDisposable
{
    private readonly KukaIiwa _robot;

    /// <summary>Varsayılan robot adresi <c>172.31.1.147</c>.</summary>
    public const string DefaultIpAddress = "172.31.1.147";

    /// <summary>Varsayılan robot UDP portu.</summary>
    public const int DefaultPort = 30000;

    /// <summary>
    /// Robot programında yerleşik hareket kimlikleri; <see cref="RobotMovement.Id"/> bunlardan biriyle eşleşirse komut gönderilir.
    /// </summary>
    public IReadOnlyList<string> BuiltInMovementIds { get; } = new[] { "HalfCircle", "ZigZag", "Circle", "ZoomIn" };

    /// <summary>
    /// Bir <see cref="KukaIiwaService"/> oluşturur.
    /// </summary>
    /// <param name="ipAddress">Robot sunucusunun adresi.</param>
    /// <param name="port">Robot sunucusunun UDP portu.</param>
    public KukaIiwaService(string ipAddress = "172.31.1.147", int port = 30000)
    {
        // A null ipAddress throws ArgumentNullException from the Host setter. The constructor does
        // not start the connection loop.
        _robot = new KukaIiwa { IpAddress = ipAddress, Port = port };
        // These handlers re-raise each event with this service as the sender.
        _robot.ConnectionStatusChanged += OnConnectionStatusChanged;
        _robot.ConnectionStateChanged += OnConnectionStateChanged;
        _robot.RobotFault += OnRobotFault;
    }

    /// <summary>
    /// Robot bulma bildirimi. Bu sürücü yayınlamaz.
    /// </summary>
    public event EventHandler<RobotDiscoveredEventArgs>? RobotDiscovered;

    /// <summary>
    /// Bağlantı durumu (bağlı / bağlı değil) değişti.
    /// </summary>
    public event EventHandler<bool>? ConnectionStatusChanged;

    /// <summary>
    /// Ayrıntılı bağlantı durumu değişti; <see cref="ConnectionStatusChanged" />'den daha ayrıntılıdır.
    /// </summary>
    public event EventHandler<RobotConnectionState>? ConnectionStateChanged;

    /// <summary>
    /// Robot hata bildirimi: gönderim hataları, dinleyici yokluğu ve gelmeyen onaylar bu olayla bildirilir.
    /// </summary>
    public event EventHandler<RobotFaultEventArgs>? RobotFault;

    /// <summary>Robot sunucusunun IP adresi.</summary>
    public string IpAddress { get => _robot.IpAddress; set => _robot.IpAddress = value; }

    /// <summary>Robot sunucusunun UDP portu.</summary>
    public int Port { get => _robot.Port; set => _robot.Port = value; }

    /// <summary>
    /// true ise bağlantı durumu ping ile izlenir; false ise bağlantı doğrudan hazır sayılır.
    /// </summary>
    public bool PingGateEnabled { get => _robot.PingGateEnabled; set => _robot.PingGateEnabled = value; }

    /// <summary>
    /// Robot onayı zaman aşımı süresi (ms).
    /// </summary>
    public int AckTimeoutMs { get => _robot.AckTimeoutMs; set => _robot.AckTimeoutMs = value; }

    /// <summary>
    /// Robot hazır durumdaysa true.
    /// </summary>
    public bool IsConnected => _robot.IsConnected;

    /// <summary>
    /// Güncel bağlantı durumu.
    /// </summary>
    public RobotConnectionState ConnectionState => _robot.ConnectionState;

    /// <summary>
    /// Bağlantı döngüsünü başlatır.
    /// </summary>
    public void Connect() => _robot.Connect();

    /// <summary>
    /// Bağlantı döngüsünü durdurur.
    /// </summary>
    public void Disconnect() => _robot.Disconnect();

    /// <summary>
    /// Yerleşik bir hareketi başlatır. Bilinmeyen hareket kimliğinde iz yazılır ve komut gönderilmez.
    /// </summary>
    public async Task DoMovementAsync(RobotMovement movement, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(movement);

        // The Id is compared exactly and case-sensitively. "circle" does not match "Circle".
        string? command = movement.Id switch
        {
            "HalfCircle" => KukaIiwa.CommandHalfCircle,
            "ZigZag" => KukaIiwa.CommandZigZag,
            "Circle" => KukaIiwa.CommandCircle,
            "ZoomIn" => KukaIiwa.CommandZoomIn,
            _ => null,
        };
        // An unknown Id only writes a trace: no exception, no RobotFault, and the method still
        // completes normally.
        if (command is null)
        {
            Trace.WriteLine($"[KukaIiwaService] DoMovementAsync: {movement} robot programında yok (yerleşik: {string.Join(", ", BuiltInMovementIds)}) — komut gönderilmedi.");
            return;
        }

        // The bool result is discarded. A failed send or a missing ACK reaches callers only
        // through RobotFault.
        await _robot.SendCommandAsync(command, cancellationToken).ConfigureAwait(false);
    }

    /// <summary><see cref="DoMovementAsync" /></summary>
    [Obsolete("DoMovementAsync(RobotMovement) kullanın.")]
    public async Task DoMovement(MovementType movementType)
        {
        // Any value outside the four named members, including an undefined cast value, maps to
        // null and only traces.
        string? command = movementType switch
        {
            MovementType.HalfCircle => KukaIiwa.CommandHalfCircle,
            MovementType.ZigZag => KukaIiwa.CommandZigZag,
            MovementType.Circle => KukaIiwa.CommandCircle,
            MovementType.ZoomIn => KukaIiwa.CommandZoomIn,
            _ => null,
        };
        if (command is null)
        {
            Trace.WriteLine($"[KukaIiwaService] DoMovement: bilinmeyen hareket tipi {movementType} — komut gönderilmedi.");
            return;
        }

        // This path sends without a cancellation token.
        await _robot.SendCommandAsync(command).ConfigureAwait(false);
    }

    /// <summary>
    /// Boşta döngüsünü başlatan komutu gönderir.
    /// </summary>
    /// <returns>Robot onay verdiyse true.</returns>
    public Task<bool> StartIdleAsync(CancellationToken cancellationToken = default)
        => _robot.SendCommandAsync(KukaIiwa.CommandIdleStart, cancellationToken);

    /// <summary>
    /// Boşta döngüsünü sonlandıran komutu gönderir.
    /// </summary>
    public Task<bool> StopIdleAsync(CancellationToken cancellationToken = default)
        => _robot.SendCommandAsync(KukaIiwa.CommandIdleStop, cancellationToken);

    /// <summary>
    /// Ham bir komut dizesini robota gönderir.
    /// </summary>
    /// <returns>Robot onay verdiyse true.</returns>
    public Task<bool> SendRawCommandAsync(string command, CancellationToken cancellationToken = default) => _robot.SendCommandAsync(command, cancellationToken);

    /// <inheritdoc cref="IRobotService.MoveToPackingPose" />
    public void MoveToPackingPose() => LogUnsupported(nameof(MoveToPackingPose));

    /// <inheritdoc cref="IRobotService.MoveToCameraInstallationPose" />
    public void MoveToCameraInstallationPose() => LogUnsupported(nameof(MoveToCameraInstallationPose));

    /// <inheritdoc cref="IRobotService.MoveToZeroPose" />
    public void MoveToZeroPose() => LogUnsupported(nameof(MoveToZeroPose));

    /// <inheritdoc cref="IRobotService.MoveToMovementStartPose" />
    [Obsolete("Hareketin ilk noktasına MoveToJointsAsync ile gidin (iiwa'da desteklenmez).")]
    public void MoveToMovementStartPose(MovementType movementType) => LogUnsupported($"{nameof(MoveToMovementStartPose)}({movementType})");

    /// <inheritdoc cref="IRobotService.MoveToTargetWithLookAt" />
    public void MoveToTargetWithLookAt(
        TranslationMatrix endEffectorTargetTranslation,
        TranslationMatrix lookAtTarget) =>
        LogUnsupported(nameof(MoveToTargetWithLookAt));

    /// <inheritdoc cref="IRobotService.ClearError" />
    public void ClearError() => LogUnsupported(nameof(ClearError));

    /// <inheritdoc cref="IRobotService.RunJointSequenceAsync" />
        public Task RunJointSequenceAsync(IReadOnlyList<JointWaypoint> waypoints, int? speedFactor = null, int? cp = null, CancellationToken cancellationToken = default)
            => Task.FromException(Unsupported(nameof(RunJointSequenceAsync)));

    /// <inheritdoc cref="IRobotService.MoveToJointsAsync" />
    public Task MoveToJointsAsync(double[] joints, int? speedJ = null, int? accJ = null, CancellationToken cancellationToken = default)
        => Task.FromException(Unsupported(nameof(MoveToJointsAsync)));

    /// <inheritdoc cref="IRobotService.GetCurrentJointsAsync" />
    /// <remarks>UDP sürücüsünde eklem geri beslemesi olmadığından her zaman desteklenmiyor sonucu döner.</remarks>
    public Task<JointReadResult> GetCurrentJointsAsync(CancellationToken cancellationToken = default)
    {
        // A cancelled token throws here directly, before any task is returned.
        cancellationToken.ThrowIfCancellationRequested();
        LogUnsupported(nameof(GetCurrentJointsAsync));
        return Task.FromResult(JointReadResult.NotSupported(
            "KUKA iiwa UDP sürücüsünde eklem geri beslemesi yok: taşıma tek yönlüdür, ACK yalnızca komutun alındığını bildirir. " +
            "Robot FRI'ye açılırsa bu üye gerçek veriyle doldurulabilir."));
    }

    /// <summary>
    /// Members returning void only write this trace and return, so callers get no failure signal.
    /// </summary>
    private static void LogUnsupported(string member)
    {
        Trace.WriteLine("[KukaIiwaService] DESTEKLENMİYOR: " + member + " — iiwa UDP protokolünde karşılığı yok, komut gönderilmedi.");
    }

    /// <summary>
    /// Task-returning members wrap this exception in a faulted task, so awaiting them throws
    /// NotSupportedException.
    /// </summary>
    private static NotSupportedException Unsupported(string member)
    {
        string message = member + " KUKA iiwa UDP sürücüsünde desteklenmiyor: protokol tek yönlüdür, eklem kontrolü/geri beslemesi yoktur.";
        Trace.WriteLine("[KukaIiwaService] DESTEKLENMİYOR: " + message);
        return new NotSupportedException(message);
    }

    public void Dispose()
    {
        // Handlers are removed before _robot.Dispose. The Disabled state that Dispose sets through
        // Disconnect is therefore not forwarded.
        _robot.ConnectionStatusChanged -= OnConnectionStatusChanged;
        _robot.ConnectionStateChanged -= OnConnectionStateChanged;
        _robot.RobotFault -= OnRobotFault;
        _robot.Dispose();
    }

    private void OnConnectionStatusChanged(object? sender, bool isConnected)
    {
        ConnectionStatusChanged?.Invoke(this, isConnected);
    }

    private void OnConnectionStateChanged(object? sender, RobotConnectionState state)
    {
        ConnectionStateChanged?.Invoke(this, state);
    }

    private void OnRobotFault(object? sender, RobotFaultEventArgs e)
    {
        RobotFault?.Invoke(this, e);
    }
}
