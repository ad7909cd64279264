/*
 * Keeps one robot chosen from a fixed catalog, builds and wires its driver on demand, and routes
 * every motion request through that driver. The chosen robot, its address, the per-movement
 * waypoints and the movement table live in settings, and the table falls back to a per-robot JSON
 * file and then to a built-in table. These values are re-read on each use. SetActive and
 * SelectRobotAsync decide when the driver connects, while SwitchTo tears down the old driver.
 * RunTimedAsync records measured arrival times, from which the timing methods derive the record
 * end and slow-motion segments.
 */
using System.Diagnostics;
using System.Text.Json;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;
using GalriVio.Client.RoboticsLibrary.Enums;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;
using GalriVio.Client.RoboticsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.RoboticsLibrary.Core.Constants;

namespace GalriVio.Client.RoboticsLibrary.Services;

/// <summary>
/// Robot kataloğu, seçili robot, hareket verisi ve bağlantı durumunu yönetir. Seçili robotun
/// sürücüsünü (<see cref="IRobotService"/>) kurar, modül etkinken bağlar ve hareketleri ona
/// yürütür. Son yürütülen hareketin ölçülen zamanlaması oturum videosuna
/// (<see cref="IVideoMotionTimingSource"/>) verilir.
/// </summary>
public sealed class RoboticsService : IRoboticsService, IVideoMotionTimingSource, IDisposable
{
    /// <summary>
    /// Catalog value keys: Find compares them ignoring case, and CreateDriver and
    /// GetPackageMovementTable switch on them.
    /// </summary>
    public const string Nova5 = "nova5";
    public const string IiwaFourteen = "iiwa14";
    public const string Fr5 = "fr5";

    /// <summary>Hareket tablosunun kaynağı: etkinliğin kendi tablosu, kullanıcının varsayılanı ya da paket.</summary>
    public const string SourceEvent = "event";
    /// <summary>
    /// MovementTableSource returns one of these to tell which of the three LoadTable levels
    /// supplied the table.
    /// </summary>
    public const string SourceDefault = "default";
    public const string SourcePackage = "package";

    /// <summary>
    /// Speed percent used for jogging, as the default for manual joint moves, and for the auto-head
    /// move.
    /// </summary>
    private const int DefaultLiveSpeedPercent = 15;

    /// <summary>
    /// Desteklenen robotlar; değerler kurulu 3D modellerin anahtarlarıdır.
    /// </summary>
    private static readonly RoboticsRobotDescriptor[] Catalog =
    [
        new("Dobot Nova 5", Nova5, string.Empty, DobotNova5Service.DefaultIpAddress, RobotSetupGuide.Dobot,
            new RoboticsRobotCapabilities(JointSequences: true, Poses: true, Discovery: true), driverAvailable: true),
        new("KUKA LBR iiwa 14", IiwaFourteen, string.Empty, KukaIiwaService.DefaultIpAddress, RobotSetupGuide.KukaIiwa,
            new RoboticsRobotCapabilities(JointSequences: false, Poses: false, Discovery: false, EditableMotion: false), driverAvailable: true),
        new("Fairino FR5", Fr5, string.Empty, FairinoFR5Service.DefaultIpAddress, RobotSetupGuide.FairinoFR5,
            new RoboticsRobotCapabilities(JointSequences: true, Poses: true, Discovery: false), driverAvailable: true),
    ];

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; the same options
    /// both write and read the waypoint JSON, so saved values round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly ISettingsService _settings;
    /// <summary>
    /// Guards the swaps of _selected, _driver and _active and the writes of the last-run fields, so
    /// these change together.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// Always a catalog entry and never null; the constructor falls back to the first entry.
    /// </summary>
    private RoboticsRobotDescriptor _selected;
    /// <summary>
    /// Created lazily by Driver, and reset to null by SwitchTo and Dispose.
    /// </summary>
    private IRobotService? _driver;
    private bool _active;
    /// <summary>
    /// Set by StartAutoHead and cleared by StopAutoHead and SwitchTo.
    /// </summary>
    private bool _autoHead;
    private MovementType _selectedMovement = MovementType.HalfCircle;
    /// <summary>
    /// Null until SetSelectedDataMovement is called; SelectedDataMovement falls back when this id
    /// is missing or disabled.
    /// </summary>
    private string? _selectedDataMovementId;

    // Son yürütülen hareketin ölçülen zamanlaması (hız uygulanmış hâli, noktaya varış saniyeleri,
    // bitiş saniyesi).
    private RobotMovement? _lastRun;
    /// <summary>
    /// Maps a waypoint index to the seconds since the movement started; the dictionary is replaced
    /// as a whole and never edited in place.
    /// </summary>
    private Dictionary<int, double> _lastRunPoints = new();
    /// <summary>
    /// Seconds at which the driver reported completion; null when it never did.
    /// </summary>
    private double? _lastRunSeconds;

    public RoboticsService(ISettingsService settings)
    {
        _settings = settings;
        // A missing or unknown saved value selects the first catalog entry; no driver is created
        // here and nothing connects.
        _selected = Find(_settings.GetValue<string>(RoboticsSettingsKeys.SelectedRobot)) ?? Catalog[0];
    }

    public IReadOnlyList<RoboticsRobotDescriptor> AvailableRobots => Catalog;
    public RoboticsRobotDescriptor SelectedRobot => _selected;
    /// <summary>
    /// Without a driver these report Disconnected and false, and they do not build one.
    /// </summary>
    public RobotConnectionState ConnectionState => _driver?.ConnectionState ?? RobotConnectionState.Disconnected;
    public bool IsConnected => _driver?.IsConnected ?? false;

    public event EventHandler<RobotConnectionState>? ConnectionStateChanged;
    public event EventHandler? StateChanged;
    public event EventHandler<RoboticsDiscoveredRobot>? RobotDiscovered;
    public event EventHandler<RoboticsRobotFault>? RobotFault;

    public bool IsActive => _active;

    public RoboticsRobotCapabilities SelectedCapabilities => _selected.Capabilities;
    public MovementType SelectedMovement => _selectedMovement;

    // ------------------------------------------------------------------
    // Sürücü ve bağlantı
    // ------------------------------------------------------------------

    /// <summary>Seçili robotun sürücüsü; ilk kullanımda kurulur (bağlanmaz). Sürücüsü olmayan robotta null.</summary>
    private IRobotService? Driver
    {
        get
        {
            lock (_gate)
            {
                // Creation happens under the lock, so concurrent first accesses build and attach
                // only one driver. If CreateDriver returns null, the next access tries again.
                if (_driver is null && _selected.DriverAvailable)
                {
                    _driver = CreateDriver(_selected);
                    if (_driver is not null)
                        Attach(_driver);
                }
                return _driver;
            }
        }
    }

    private IRobotService? CreateDriver(RoboticsRobotDescriptor robot)
    {
        // The address is set in the driver at creation, and ConnectSelected sets it again before
        // every connect.
        var ip = IpAddressFor(robot);
        // A value with no case here yields no driver, even when DriverAvailable is true.
        return robot.Value switch
        {
            Nova5 => new DobotNova5Service { IpAddress = ip },
            IiwaFourteen => new KukaIiwaService(ip),
            Fr5 => new FairinoFR5Service(ip),
            _ => null,
        };
    }

    private void Attach(IRobotService driver)
    {
        // Each handler is removed again in Detach; SwitchTo and Dispose detach before
        // disconnecting, so the old driver's events stop reaching this service's subscribers.
        driver.ConnectionStateChanged += OnDriverConnectionStateChanged;
        driver.RobotDiscovered += OnDriverRobotDiscovered;
        driver.RobotFault += OnDriverRobotFault;
    }

    private void Detach(IRobotService driver)
    {
        driver.ConnectionStateChanged -= OnDriverConnectionStateChanged;
        driver.RobotDiscovered -= OnDriverRobotDiscovered;
        driver.RobotFault -= OnDriverRobotFault;
    }

    private void OnDriverConnectionStateChanged(object? sender, RobotConnectionState state)
    {
        // Forwards the specific state first, then raises the general StateChanged for listeners
        // that only re-read properties.
        ConnectionStateChanged?.Invoke(this, state);
        RaiseStateChanged();
    }

    private void OnDriverRobotDiscovered(object? sender, RobotDiscoveredEventArgs e)
        => RobotDiscovered?.Invoke(this, new RoboticsDiscoveredRobot(e.IpAddress, e.Model ?? _selected.DisplayName));

    private void OnDriverRobotFault(object? sender, RobotFaultEventArgs e)
        => RobotFault?.Invoke(this, new RoboticsRobotFault(e.Kind, e.ErrorId, e.Command, e.Message));

    private void RaiseStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

    private static RoboticsRobotDescriptor? Find(string? value)
        => Catalog.FirstOrDefault(r => string.Equals(r.Value, value, StringComparison.OrdinalIgnoreCase));

    /// <summary>Robot adresinin dört parçasının anahtarları: RobotIpAddress1…4 ("192", "168", "5", "1").</summary>
    private static string IpOctetKey(int octet) => RoboticsSettingsKeys.RobotIpAddressPrefix + (octet + 1);

    /// <summary>
    /// Ayarlardaki adres (dört parçası da doluysa); yoksa robotun varsayılanı. GALRIVIO_ROBOT_IP_ADDRESS
    /// verilmişse varsayılanın yerine o adres kullanılır.
    /// </summary>
    private string IpAddressFor(RoboticsRobotDescriptor robot)
    {
        var octets = Enumerable.Range(0, 4).Select(i => _settings.GetValue<string>(IpOctetKey(i))?.Trim()).ToArray();
        if (octets.All(o => !string.IsNullOrEmpty(o)))
            return string.Join('.', octets);
        // The environment variable replaces the catalog default only when it is non-empty, and it
        // never overrides a complete address from settings.
        return Environment.GetEnvironmentVariable("GALRIVIO_ROBOT_IP_ADDRESS") is { Length: > 0 } address ? address : robot.DefaultIpAddress;
    }

    /// <summary>
    /// Etkinken seçili robota bağlanır; değilken bağlantıyı kapatır. Seçim ayarlardan yeniden okunur,
    /// çünkü etkinlik değişince kullanıcının kayıtlı robotu da değişmiş olabilir.
    /// </summary>
    public void SetActive(bool active)
    {
        // A missing or unknown saved value keeps the current robot instead of switching.
        var saved = Find(_settings.GetValue<string>(RoboticsSettingsKeys.SelectedRobot));
        var switched = saved is not null && !ReferenceEquals(saved, _selected);
        if (switched)
            SwitchTo(saved!);

        lock (_gate)
        {
            // Returns early only when nothing changed; after a switch it continues even with an
            // unchanged flag, because the new driver still has to be connected.
            if (_active == active && !switched)
                return;
            _active = active;
        }

        // Connecting and disconnecting run outside the lock; deactivating never creates a driver,
        // because it uses _driver and not Driver.
        if (active)
            ConnectSelected();
        else
            _driver?.Disconnect();
        RaiseStateChanged();
    }

    private void ConnectSelected()
    {
        var driver = Driver;
        if (driver is null)
            return;
        // The address is re-read on every connect, so an address changed in settings takes effect
        // without rebuilding the driver.
        driver.IpAddress = IpAddressFor(_selected);
        driver.Connect();
    }

    /// <summary>Seçili robotu değiştirir; eski sürücü kapatılır, yenisi ilk kullanımda kurulur.</summary>
    private void SwitchTo(RoboticsRobotDescriptor robot)
    {
        IRobotService? old;
        lock (_gate)
        {
            // The swap happens under the lock and the old driver is torn down afterwards, outside
            // it; _autoHead is cleared because the look-at target was set on the old driver.
            old = _driver;
            _driver = null;
            _selected = robot;
            _autoHead = false;
        }
        // With no old driver there is nothing to tear down; the new driver is built on the next
        // Driver access.
        if (old is null)
            return;
        Detach(old);
        old.Disconnect();
        (old as IDisposable)?.Dispose();
    }

    /// <summary>Keşfedilen adresi robotun adresi olarak (dört parçası) kaydeder; etkinse o adrese yeniden bağlanır.</summary>
    public async Task ApplyDiscoveredRobotAsync(string ipAddress)
    {
        // Blank input, and anything that does not split into exactly four dot-separated parts such
        // as "10.0.7", returns without saving; the parts themselves are not checked to be numbers.
        if (string.IsNullOrWhiteSpace(ipAddress))
            return;
        ipAddress = ipAddress.Trim();
        var octets = ipAddress.Split('.');
        if (octets.Length != 4)
            return;
        // Each part is saved under the key that IpAddressFor reads back.
        for (var i = 0; i < octets.Length; i++)
            await _settings.SaveSettingAsync(IpOctetKey(i), octets[i]);

        // Only an existing driver is updated; if none exists yet, the next driver created reads
        // the saved address.
        var driver = _driver;
        if (driver is not null)
        {
            driver.IpAddress = ipAddress;
            // Only an active module reconnects; otherwise the new address is used at the next
            // connect.
            if (_active)
            {
                driver.Disconnect();
                driver.Connect();
            }
        }
        RaiseStateChanged();
    }

    /// <summary>Robot seçimini kaydeder ve sürücüyü değiştirir; modül etkinse yeni robota bağlanır.</summary>
    public async Task SelectRobotAsync(string robotValue)
    {
        var robot = Find(robotValue);
        // An unknown value, or the robot already selected, does nothing, not even StateChanged.
        if (robot is null || ReferenceEquals(robot, _selected))
            return;

        // The setting is saved before switching, so a later SetActive, which re-reads it, sees the
        // same robot and does not switch again.
        await _settings.SaveSettingAsync(RoboticsSettingsKeys.SelectedRobot, robot.Value);
        SwitchTo(robot);
        if (_active)
            ConnectSelected();
        RaiseStateChanged();
    }

    public void ClearError()
    {
        _driver?.ClearError();
        RaiseStateChanged();
    }

    // ------------------------------------------------------------------
    // Klasik hareketler (eklem dizileri)
    // ------------------------------------------------------------------

    public void SetSelectedMovement(MovementType movement)
    {
        _selectedMovement = movement;
        RaiseStateChanged();
    }

    /// <summary>Klasik hareketlerde J1'e eklenen ince ayar; ayar yoksa ya da sıfırsa null.</summary>
    private int[]? MovementOffsets()
    {
        // Example: a stored offset of 2.6 yields [3], which is applied to J1 only; a missing
        // setting or 0 yields null.
        var offset = _settings.GetValue<double?>(RoboticsSettingsKeys.RobotMovementOffset) ?? 0;
        return offset == 0 ? null : [(int)Math.Round(offset)];
    }

    private IRobotService RequireDriver()
        => Driver ?? throw new InvalidOperationException($"{_selected.DisplayName} için sürücü yok.");

    /// <summary>
    /// Eklem dizisi çalıştırabilen robotlarda kayıtlı noktalar (ince ayarla) gönderilir; diğerlerinde
    /// robot programındaki aynı adlı hareket başlatılır.
    /// </summary>
    public Task RunMovementAsync(MovementType movement)
    {
        var driver = RequireDriver();
        // A robot without joint sequences gets a movement named after the enum value, for example
        // "ZigZag", for the robot program to run.
        if (!SelectedCapabilities.JointSequences)
            return driver.DoMovementAsync(new RobotMovement(movement.ToString(), movement.ToString()));

        // The waypoints come from settings or from the defaults; Build adds the J1 offset and
        // supplies the speed factor and Cp.
        var sequence = GlambotDefaultSequences.Build(GetMovementWaypoints(movement), MovementOffsets());
        return driver.RunJointSequenceAsync(sequence.Waypoints, sequence.SpeedFactor, sequence.Cp);
    }

    private static string WaypointsKey(MovementType movement) => RoboticsSettingsKeys.GlambotWaypointsPrefix + movement;

    public List<GlambotWaypointSetting> GetMovementWaypoints(MovementType movement)
    {
        var json = _settings.GetValue<string>(WaypointsKey(movement));
        // Saved JSON is used only if it parses and passes IsValid, and otherwise the defaults are
        // returned; only JsonException is caught and traced.
        if (!string.IsNullOrWhiteSpace(json))
        {
            try
            {
                var saved = JsonSerializer.Deserialize<List<GlambotWaypointSetting>>(json, JsonOptions);
                if (GlambotWaypointSetting.IsValid(saved))
                    return saved!;
            }
            catch (JsonException ex)
            {
                Trace.WriteLine($"[RoboticsService] {movement} noktalari okunamadi: {ex.Message}");
            }
        }
        return GetDefaultMovementWaypoints(movement);
    }

    public List<GlambotWaypointSetting> GetDefaultMovementWaypoints(MovementType movement)
        => GlambotDefaultSequences.DefaultWaypoints(movement);

    public async Task SaveMovementWaypointsAsync(MovementType movement, IReadOnlyList<GlambotWaypointSetting> waypoints)
    {
        // Invalid input throws before anything is written.
        if (!GlambotWaypointSetting.IsValid(waypoints))
            throw new ArgumentException("Noktalar geçersiz: her noktada ±360° içinde altı eklem olmalı.", nameof(waypoints));
        await _settings.SaveSettingAsync(WaypointsKey(movement), JsonSerializer.Serialize(waypoints, JsonOptions));
        RaiseStateChanged();
    }

    public async Task ResetMovementWaypointsAsync(MovementType movement)
    {
        // Only an event's own saved waypoints are removed; with no event selected nothing is
        // removed, and only StateChanged is raised.
        if (_settings.IsEventSelected() && _settings.HasSetting(WaypointsKey(movement)))
            await _settings.RemoveSettingAsync(WaypointsKey(movement));
        RaiseStateChanged();
    }

    /// <summary>Hareketin <paramref name="index"/>. noktasına (ince ayarla) gider.</summary>
    public Task GoToWaypointAsync(MovementType movement, int index)
    {
        var waypoints = GetMovementWaypoints(movement);
        // The index must fall within the loaded waypoints, which may be the defaults.
        if (index < 0 || index >= waypoints.Count)
            throw new ArgumentOutOfRangeException(nameof(index));
        // A one-point Build applies the same J1 offset as a full run, so the robot reaches the
        // same position it would in the sequence.
        var target = GlambotDefaultSequences.Build([waypoints[index]], MovementOffsets()).Waypoints[0];
        return RequireDriver().MoveToJointsAsync(target.Joints!, target.SpeedJ, target.AccJ);
    }

    /// <summary>
    /// Robotun anlık eklemlerini okur; <paramref name="onBaseJoints"/> ince ayar çıkarılmış hâlini
    /// (noktaya kaydedilecek değerleri) alır.
    /// </summary>
    public async Task<JointReadResult> ReadCurrentWaypointJointsAsync(MovementType movement, Action<double[]>? onBaseJoints = null, CancellationToken cancellationToken = default)
    {
        var driver = Driver;
        // Returns a NotSupported result instead of throwing when there is no driver.
        if (driver is null)
            return JointReadResult.NotSupported($"{_selected.DisplayName} için sürücü yok.");
        var read = await driver.GetCurrentJointsAsync(cancellationToken).ConfigureAwait(false);
        if (read.Joints is { } joints && onBaseJoints is not null)
        {
            var offsets = MovementOffsets();
            // Works on a clone, so the returned read keeps the raw joints. Example: J1 reads 32
            // with offset [3], so the callback gets 29, which Build turns back into 32.
            var baseJoints = (double[])joints.Clone();
            for (var i = 0; offsets is not null && i < offsets.Length && i < baseJoints.Length; i++)
                baseJoints[i] -= offsets[i];
            onBaseJoints(baseJoints);
        }
        return read;
    }

    // ------------------------------------------------------------------
    // Hareket tablosu
    // ------------------------------------------------------------------

    private string TableKey => RoboticsSettingsKeys.GlambotMovementTable + "_" + _selected.Value;

    /// <summary>Kullanıcının seçili robot için kaydettiği varsayılan tablo dosyası.</summary>
    private string DefaultTablePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "GalriVio", "Robotics", _selected.Value + ".movements.json");

    /// <summary>Etkinliğin tablosu, yoksa kullanıcının varsayılanı, o da yoksa paket tablosu.</summary>
    private (RobotMovementTable Table, string Source) LoadTable()
    {
        // Each call reads settings, and possibly the file, again, so every caller gets a fresh
        // table. An unreadable event table falls through to the file, and an unreadable file falls
        // through to the package table.
        if (_settings.IsEventSelected())
        {
            var json = _settings.GetValue<string>(TableKey);
            if (!string.IsNullOrWhiteSpace(json))
            {
                try { return (RobotMovementTable.FromJson(json), SourceEvent); }
                catch (JsonException ex) { Trace.WriteLine($"[RoboticsService] etkinlik tablosu okunamadi: {ex.Message}"); }
            }
        }

        var path = DefaultTablePath;
        if (File.Exists(path))
        {
            try { return (RobotMovementTable.FromJson(File.ReadAllText(path)), SourceDefault); }
            catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
            {
                Trace.WriteLine($"[RoboticsService] varsayilan tablo okunamadi ({path}): {ex.Message}");
            }
        }

        return (GetPackageMovementTable(), SourcePackage);
    }

    /// <summary>
    /// Each of these properties loads the table anew on every access.
    /// </summary>
    public string MovementTableSource => LoadTable().Source;

    public IReadOnlyList<RobotMovement> DataMovements => LoadTable().Table.Movements;

    public IReadOnlyList<RobotMovement> EnabledDataMovements => LoadTable().Table.Movements.Where(m => m.Enabled).ToList();

    public RobotMovement SelectedDataMovement
    {
        get
        {
            var movements = LoadTable().Table.Movements;
            // Example: if the chosen id is disabled or absent, the first enabled movement is
            // returned; if all movements are disabled, the first one; an empty table gives null.
            return movements.FirstOrDefault(m => m.Enabled && m.Id == _selectedDataMovementId)
                   ?? movements.FirstOrDefault(m => m.Enabled)
                   ?? movements.FirstOrDefault()!;
        }
    }

    public void SetSelectedDataMovement(string movementId)
    {
        _selectedDataMovementId = movementId;
        RaiseStateChanged();
    }

    /// <summary>Düzenleme için tablonun bağımsız kopyası.</summary>
    public RobotMovementTable GetEditableMovementTable() => LoadTable().Table;

    /// <summary>
    /// Robotla gelen tablo: Dobot'ta sürücünün gömülü tablosu, eklem dizisi çalıştırabilen diğer
    /// robotlarda fabrika noktaları, diğerlerinde robot programındaki hareketler (noktasız).
    /// </summary>
    public RobotMovementTable GetPackageMovementTable()
    {
        // Nova5 takes its table from the driver library's own defaults.
        if (_selected.Value == Nova5)
            return DobotGlambotDefaults.CreateTable();

        var table = new RobotMovementTable();
        if (_selected.Capabilities.JointSequences)
        {
            foreach (var (movement, icon) in new[]
                     {
                         (MovementType.HalfCircle, "arc"),
                         (MovementType.ZigZag, "zigzag"),
                         (MovementType.Circle, "arc-reverse"),
                         (MovementType.ZoomIn, "push-in"),
                     })
            {
                // Circle, yayın ters yönü (HalfCircleReverse) noktalarını kullanır.
                var source = movement == MovementType.Circle ? MovementType.HalfCircleReverse : movement;
                var id = movement.ToString();
                // Each movement's id and display name are the enum name, with its factory
                // waypoints and an icon key.
                table.Movements.Add(new RobotMovement(id, id, GlambotDefaultSequences.For(source).Waypoints.ToList()) { IconKey = icon });
            }
            return table;
        }

        // Other robots list the driver's built-in ids without waypoints; with no driver the table
        // is empty.
        foreach (var id in Driver?.BuiltInMovementIds ?? Array.Empty<string>())
            table.Movements.Add(new RobotMovement(id, id));
        return table;
    }

    /// <summary>Etkinlik seçiliyse etkinliğin tablosu olarak, değilse kullanıcının varsayılanı olarak yazar.</summary>
    public async Task SaveMovementTableAsync(RobotMovementTable table)
    {
        ArgumentNullException.ThrowIfNull(table);
        // Here, unlike SaveMovementTableAsDefaultAsync, write errors from the file branch reach
        // the caller.
        if (_settings.IsEventSelected())
            await _settings.SaveSettingAsync(TableKey, table.ToJson());
        else
            await WriteDefaultTableAsync(table);
        RaiseStateChanged();
    }

    /// <summary>
    /// Tabloyu kullanıcının varsayılanı olarak yazar; etkinliğin kendi tablosu kaldırılır ki etkinlik
    /// varsayılanı izlesin. Başarıda null, yazılamazsa hatanın metni döner.
    /// </summary>
    public async Task<string?> SaveMovementTableAsDefaultAsync(RobotMovementTable table)
    {
        ArgumentNullException.ThrowIfNull(table);
        try
        {
            // The file is written before the event table is removed, so a failed write keeps the
            // event table and returns the message without raising StateChanged.
            await WriteDefaultTableAsync(table);
            if (_settings.IsEventSelected() && _settings.HasSetting(TableKey))
                await _settings.RemoveSettingAsync(TableKey);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return ex.Message;
        }
        RaiseStateChanged();
        return null;
    }

    private async Task WriteDefaultTableAsync(RobotMovementTable table)
    {
        var path = DefaultTablePath;
        // Creates the folder on first save; the file is then replaced as a whole.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, table.ToJson());
    }

    /// <summary>Etkinliğin kendi tablosunu kaldırır; etkinlik varsayılan ya da paket tablosuna döner.</summary>
    public async Task ResetMovementTableAsync()
    {
        // Without a selected event nothing is removed, because the table then already comes from
        // the file or the package.
        if (_settings.IsEventSelected() && _settings.HasSetting(TableKey))
            await _settings.RemoveSettingAsync(TableKey);
        RaiseStateChanged();
    }

    /// <summary>
    /// Hareketin kopyası: kendi bakış noktası ve kamera dönüşü yoksa tablonunkiler. Tablonun kaide
    /// yüksekliği sürücünün çalışma alanına işlenir.
    /// </summary>
    private RobotMovement Resolve(RobotMovement movement, double[]? lookAtTargetMm, double? cameraRollDeg, double? pedestalHeightMm)
    {
        // Besides copying, this sets the driver's pedestal height when a height is given and the
        // driver exposes a workcell.
        if (pedestalHeightMm is not null && Driver is IRobotWorkcell workcell)
            workcell.Workcell.PedestalHeightMm = pedestalHeightMm;

        // The waypoints are cloned, so changes to the returned movement leave the table untouched;
        // the movement's own look-at and roll take precedence over the given ones.
        return new RobotMovement(movement.Id, movement.DisplayName, movement.Waypoints.Select(w => w.Clone()).ToList())
        {
            SpeedPercent = movement.SpeedPercent,
            Enabled = movement.Enabled,
            IconKey = movement.IconKey,
            LookAtTargetMm = movement.LookAtTargetMm ?? lookAtTargetMm,
            CameraRollDeg = movement.CameraRollDeg ?? cameraRollDeg,
            VideoTimeline = movement.VideoTimeline,
            CameraRecommendation = movement.CameraRecommendation,
        };
    }

    private RobotMovement Resolve(RobotMovement movement)
    {
        var table = LoadTable().Table;
        return Resolve(movement, table.LookAtTargetMm, table.CameraRollDeg, table.PedestalHeightMm);
    }

    public Task RunDataMovementAsync(string movementId)
    {
        // The table is loaded once and used both to find the movement and to supply its look-at,
        // roll and pedestal values.
        var table = LoadTable().Table;
        // An id that is missing from the current table throws ArgumentException.
        var movement = table.Find(movementId)
                       ?? throw new ArgumentException($"Hareket tablosunda '{movementId}' yok.", nameof(movementId));
        return RunTimedAsync(Resolve(movement, table.LookAtTargetMm, table.CameraRollDeg, table.PedestalHeightMm));
    }

    /// <summary>
    /// Hareketi sürücüye yürütür; sürücü ilerleme bildiriyorsa noktalara varış saniyeleri ve bitiş
    /// saniyesi video zamanlaması için saklanır.
    /// </summary>
    private async Task RunTimedAsync(RobotMovement movement)
    {
        var driver = RequireDriver();
        // Filled on the progress event's thread, so every access is locked.
        var points = new Dictionary<int, double>();
        double? completed = null;

        void OnProgress(object? sender, MovementProgressEventArgs e)
        {
            lock (points)
            {
                // Only the first arrival per index is kept, and negative indexes are ignored.
                if (e.Kind == MovementProgressKind.PointReached && e.PointIndex >= 0)
                    points.TryAdd(e.PointIndex, e.ElapsedSeconds);
                else if (e.Kind == MovementProgressKind.Completed)
                    completed = e.ElapsedSeconds;
            }
        }

        // A driver without progress reporting leaves points empty and completed null, so RecordEnd
        // later relies on the timeline's end seconds or returns null.
        var progress = driver as IRobotMovementProgress;
        if (progress is not null)
            progress.MovementProgress += OnProgress;
        try
        {
            await driver.DoMovementAsync(movement).ConfigureAwait(false);
        }
        finally
        {
            // The handler is removed and the results are stored in finally, so a failed or
            // cancelled run still replaces the last run; the locks are taken points first, then
            // _gate.
            if (progress is not null)
                progress.MovementProgress -= OnProgress;
            lock (points)
            {
                lock (_gate)
                {
                    // Stores the speed-applied copy, so its timeline matches the speed actually
                    // used.
                    _lastRun = movement.WithSpeedApplied();
                    _lastRunPoints = new Dictionary<int, double>(points);
                    _lastRunSeconds = completed;
                }
            }
        }
    }

    /// <summary>
    /// Çekim geri sayımı başladı: robot geri sayım sürerken seçili hareketin ilk noktasına gider,
    /// geri sayım bitince hareketi yürütür. Modül etkin değilse ya da robot bağlı değilse bir şey
    /// yapılmaz.
    /// </summary>
    public async Task StartCaptureCountdownAsync(double countdownSeconds)
    {
        // Returns without any action when the module is inactive or the robot is disconnected.
        if (!_active || !IsConnected)
            return;
        var selected = SelectedDataMovement;
        if (selected is null)
            return;

        // The time spent on the move to the first point counts against the countdown.
        var started = DateTime.UtcNow;
        var movement = Resolve(selected);
        try
        {
            // Finds the first waypoint with joints; if there is none, or the driver has no
            // workcell, the pre-move is skipped.
            var first = movement.Waypoints.ToList().FindIndex(w => w.Joints is not null);
            if (first >= 0 && Driver is IRobotWorkcell workcell)
                await workcell.MoveToMovementPointAsync(movement, first).ConfigureAwait(false);

            // Example: a 5 s countdown and a 2 s move to the first point leave a 3 s wait, while a
            // 6 s move leaves none; a negative countdown counts as 0.
            var remaining = TimeSpan.FromSeconds(Math.Max(0, countdownSeconds)) - (DateTime.UtcNow - started);
            if (remaining > TimeSpan.Zero)
                await Task.Delay(remaining).ConfigureAwait(false);

            await RunTimedAsync(movement).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Failures are traced and not rethrown, so the capture flow continues without the
            // robot.
            Trace.WriteLine($"[RoboticsService] cekim hareketi {movement} basarisiz: {ex.GetType().Name} {ex.Message}");
        }
    }

    /// <summary>Hareketin sürücüde denetimi; sürücü denetleyici değilse null (denetim yapılmadı).</summary>
    public async Task<MovementValidationResult> ValidateDataMovementAsync(RobotMovement movement, double[]? posePointMm = null, double? cameraRollDeg = null)
    {
        ArgumentNullException.ThrowIfNull(movement);
        // Returns null when the driver cannot validate.
        if (Driver is not IRobotMovementValidator validator)
            return null!;
        var table = LoadTable().Table;
        // The look-at is not merged into the movement; it goes to the validator as the pose point
        // instead, defaulting to the table's.
        var resolved = Resolve(movement, null, cameraRollDeg ?? table.CameraRollDeg, table.PedestalHeightMm);
        return await validator.ValidateMovementAsync(resolved, posePointMm ?? table.LookAtTargetMm).ConfigureAwait(false);
    }

    // ------------------------------------------------------------------
    // Canlı kontrol
    // ------------------------------------------------------------------

    public bool SupportsLiveControl => Driver is IRobotLiveControl and IRobotWorkcell;

    public bool AutoHeadEnabled => _autoHead;

    public async Task<double[]?> JogJointAsync(int jointIndex, double deltaDeg)
    {
        if (Driver is not IRobotLiveControl live)
            return null;
        try
        {
            // Cancellation propagates to the caller; any other failure is traced and yields null.
            return await live.JogJointAsync(jointIndex, deltaDeg, DefaultLiveSpeedPercent).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Trace.WriteLine($"[RoboticsService] J{jointIndex + 1} jog basarisiz: {ex.Message}");
            return null;
        }
    }

    /// <summary>Anlık eklemler (taze ya da eski okuma); okunamazsa null.</summary>
    public async Task<double[]?> ReadLiveJointsAsync()
    {
        var driver = Driver;
        if (driver is null)
            return null;
        var read = await driver.GetCurrentJointsAsync().ConfigureAwait(false);
        // Stale joints are accepted as well; any other status gives null.
        return read.Status is JointReadStatus.Ok or JointReadStatus.Stale ? read.Joints : null;
    }

    /// <summary>Eklemlere gider ve varılan eklemleri döner; hareket başarısızsa null.</summary>
    public async Task<double[]?> MoveJointsManualAsync(double[] joints, int speedPercent = DefaultLiveSpeedPercent)
    {
        var driver = Driver;
        if (driver is null || joints is null)
            return null;
        // Example: 0 becomes 1 and 250 becomes 100; the same value is used for both speed and
        // acceleration.
        var speed = Math.Clamp(speedPercent, 1, 100);
        try
        {
            await driver.MoveToJointsAsync(joints, speed, speed).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Trace.WriteLine($"[RoboticsService] elle eklem hareketi basarisiz: {ex.Message}");
            return null;
        }
        // Returns the joints read after the move, not the requested ones.
        return await ReadLiveJointsAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Oto Kafa: sürücüye tablonun bakış noktası verilir; bilek eklemlerini o hesaplar ve kamera
    /// hedefe bakar. Robot anlık konumunda bakışa çevrilir; varılan eklemler döner.
    /// </summary>
    public async Task<double[]?> StartAutoHeadAsync()
    {
        var table = LoadTable().Table;
        // Requires a target with at least three values.
        if (table.LookAtTargetMm is not { Length: >= 3 } target)
            return null;
        if (!SetDriverLookAt(target, table.CameraRollDeg))
            return null;
        // Set before moving; if the joint read or the move then fails, the method returns null
        // with auto-head still marked on until StopAutoHead clears it.
        _autoHead = true;
        RaiseStateChanged();

        var current = await ReadLiveJointsAsync().ConfigureAwait(false);
        if (current is null)
            return null;
        try
        {
            // A one-point sequence to the current joints lets the driver apply the look-at at the
            // robot's present position.
            await RequireDriver().RunJointSequenceAsync(
                [new JointWaypoint(current, DefaultLiveSpeedPercent, DefaultLiveSpeedPercent)]).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Trace.WriteLine($"[RoboticsService] Oto Kafa baslatilamadi: {ex.Message}");
            return null;
        }
        return await ReadLiveJointsAsync().ConfigureAwait(false);
    }

    public void StopAutoHead()
    {
        if (!_autoHead)
            return;
        // Passing null clears the driver's look-at target; because the roll is null, the driver
        // keeps its previous roll.
        SetDriverLookAt(null, null);
        _autoHead = false;
        RaiseStateChanged();
    }

    /// <summary>Bakış noktasını sürücüye verir; sürücü bakışı desteklemiyorsa false.</summary>
    private bool SetDriverLookAt(double[]? targetMm, double? cameraRollDeg)
    {
        // Only two driver types accept a look-at target; a null roll leaves the driver's roll
        // unchanged.
        switch (Driver)
        {
            case DobotNova5Service dobot:
                dobot.LookAtTarget = targetMm;
                if (cameraRollDeg is { } dobotRoll) dobot.CameraRollDeg = dobotRoll;
                return true;
            case FairinoFR5Service fairino:
                fairino.LookAtTarget = targetMm;
                if (cameraRollDeg is { } fairinoRoll) fairino.CameraRollDeg = fairinoRoll;
                return true;
            default:
                return false;
        }
    }

    public Task StopLiveAsync()
        => Driver is IRobotLiveControl live ? live.StopJogAsync() : Task.CompletedTask;

    public async Task<PointCaptureResult?> CaptureCurrentPointAsync()
        => Driver is IRobotWorkcell workcell ? await workcell.CaptureCurrentPointAsync().ConfigureAwait(false) : null;

    /// <summary>
    /// An unsupported driver gets a faulted task instead of a synchronous throw.
    /// </summary>
    public Task MoveToMovementPointAsync(RobotMovement movement, int pointIndex)
        => Driver is IRobotWorkcell workcell
            ? workcell.MoveToMovementPointAsync(Resolve(movement), pointIndex)
            : Task.FromException(new NotSupportedException($"{_selected.DisplayName} noktaya gitmeyi desteklemiyor."));

    public Task PlayFromPointAsync(RobotMovement movement, int fromIndex, int speedPercent)
        => Driver is IRobotWorkcell workcell
            ? workcell.PlayFromPointAsync(Resolve(movement), fromIndex, null, speedPercent)
            : Task.FromException(new NotSupportedException($"{_selected.DisplayName} noktadan oynatmayı desteklemiyor."));

    public PointDescription? DescribePoint(double[] joints, double[] targetMm)
        => joints is not null && Driver is IRobotWorkcell workcell ? workcell.DescribePoint(joints, targetMm) : null;

    // ------------------------------------------------------------------
    // Kurulum pozları
    // ------------------------------------------------------------------

    public Task MoveToZeroPoseAsync() => Task.Run(() => RequireDriver().MoveToZeroPose());

    public Task MoveToPackingPoseAsync() => Task.Run(() => RequireDriver().MoveToPackingPose());

    public Task MoveToCameraInstallationPoseAsync() => Task.Run(() => RequireDriver().MoveToCameraInstallationPose());

    /// <summary>
    /// Uses the same path as RunMovementAsync, so the saved ZoomIn waypoints and the J1 offset
    /// apply.
    /// </summary>
    public Task TestZoomInAsync() => RunMovementAsync(MovementType.ZoomIn);

    // ------------------------------------------------------------------
    // Video hareket zamanlaması
    // ------------------------------------------------------------------

    /// <summary>
    /// Seçili hareketin kayıt süresi: zaman çizelgesinin bitişi, yoksa kayıt sonu noktasına ya da
    /// hareketin sonuna kadar istenen süreler. Modül etkin değilse ya da süre bilinmiyorsa null.
    /// </summary>
    public double? GetRecordDurationSeconds()
    {
        if (!_active || SelectedDataMovement is not { } selected)
            return null;
        // Planned from the requested durations at the applied speed, not measured.
        var movement = Resolve(selected).WithSpeedApplied();
        var (points, total) = PlannedPointSeconds(movement);
        // A zero, negative or unknown result gives null.
        return RecordEnd(movement.VideoTimeline, points, total) is > 0 and var end ? end : null;
    }

    /// <summary>Son yürütülen hareketin ölçülen kayıt sonu; hareket yürütülmediyse planlanan.</summary>
    public double? GetMotionRecordEndSeconds()
    {
        if (!_active)
            return null;
        // Once a movement has run, its measured data is used even if the selection has changed
        // since.
        lock (_gate)
        {
            if (_lastRun is not null)
                return RecordEnd(_lastRun.VideoTimeline, _lastRunPoints, _lastRunSeconds);
        }
        return GetRecordDurationSeconds();
    }

    /// <summary>
    /// Son yürütülen hareketin (yoksa seçili hareketin planının) ağır çekim bölümleri; noktaya
    /// bağlı bölümler ölçülen varış saniyelerine oturtulur.
    /// </summary>
    public IReadOnlyList<VideoEffectSegment> GetMotionEffectSegments()
    {
        if (!_active)
            return Array.Empty<VideoEffectSegment>();

        VideoTimeline? timeline;
        IReadOnlyDictionary<int, double> points;
        double? total;
        // Takes the last run's timeline, points and total together under the lock.
        lock (_gate)
        {
            (timeline, points, total) = _lastRun is not null
                ? (_lastRun.VideoTimeline, _lastRunPoints, _lastRunSeconds)
                : (null, new Dictionary<int, double>(), null);
        }
        // Falls back to the plan only when nothing has run yet; a run without a timeline yields no
        // segments.
        if (timeline is null && _lastRun is null && SelectedDataMovement is { } selected)
        {
            var planned = Resolve(selected).WithSpeedApplied();
            timeline = planned.VideoTimeline;
            (points, total) = PlannedPointSeconds(planned);
        }
        if (timeline is null)
            return Array.Empty<VideoEffectSegment>();

        // Segments bound to a point are placed using these arrival seconds. Zero-length or
        // reversed segments are dropped, and factors are rounded, so 2.4 becomes 2.
        var resolved = timeline.Resolve(points);
        var segments = resolved.Segments
            .Where(s => s.ToSeconds > s.FromSeconds)
            .Select(s => new VideoEffectSegment
            {
                Start = s.FromSeconds,
                End = s.ToSeconds,
                Effect = VideoEffectKinds.Slow,
                Factor = (int)Math.Round(s.Factor),
            })
            .ToList();
        // Bölümsüz çizelgede varsayılan çarpan bütün kayda uygulanır.
        if (segments.Count == 0 && resolved.DefaultFactor is > 1 && RecordEnd(resolved, points, total) is { } end && end > resolved.RecordStartSeconds)
        {
            // Example: a default factor of 2, a record start of 1.5 s and an end of 8 s give one
            // slow segment from 1.5 s to 8 s at factor 2.
            segments.Add(new VideoEffectSegment
            {
                Start = resolved.RecordStartSeconds,
                End = end,
                Effect = VideoEffectKinds.Slow,
                Factor = (int)Math.Round(resolved.DefaultFactor.Value),
            });
        }
        return segments;
    }

    /// <summary>Kayıt sonu: çizelgenin bitişi, yoksa kayıt sonu noktasının saniyesi, yoksa hareketin sonu.</summary>
    private static double? RecordEnd(VideoTimeline? timeline, IReadOnlyDictionary<int, double> points, double? totalSeconds)
    {
        // Example: with no end seconds but a RecordUntilPointIndex of 3, the end is the seconds
        // recorded for point 3, or null if that point was never reached.
        if (timeline?.RecordEndSeconds is { } end)
            return end;
        if (timeline?.RecordUntilPointIndex is { } index)
            return points.TryGetValue(index, out var at) ? at : null;
        return totalSeconds;
    }

    /// <summary>
    /// İstenen sürelerden noktalara varış saniyeleri (önceki noktanın beklemesi dahil) ve toplam.
    /// Eklemli bir noktanın süresi yoksa o noktadan sonrası ve toplam bilinmez.
    /// </summary>
    private static (Dictionary<int, double> Points, double? Total) PlannedPointSeconds(RobotMovement movement)
    {
        // Example: A has joints and 500 ms dwell; B has joints and 2000 ms duration; C has no
        // joints and 1000 ms dwell; D has joints and 1500 ms duration. The points are 0→0, 1→2.5
        // and 3→5.0, and the total is 5.0. The first point's duration is ignored.
        var points = new Dictionary<int, double>();
        double elapsed = 0;
        var first = true;
        for (var i = 0; i < movement.Waypoints.Count; i++)
        {
            var w = movement.Waypoints[i];
            if (w.Joints is not null)
            {
                if (!first)
                {
                    // A jointed point after the first that has no duration stops the plan: the
                    // earlier points are kept and the total is null.
                    if (w.DurationMs is not { } duration)
                        return (points, null);
                    elapsed += duration / 1000.0;
                }
                first = false;
                points[i] = elapsed;
            }
            elapsed += w.DwellMs / 1000.0;
        }
        // With no jointed point at all, the total is null.
        return (points, first ? null : elapsed);
    }

    public void Dispose()
    {
        IRobotService? driver;
        lock (_gate)
        {
            // The driver is taken under the lock and torn down outside it, in the same order as in
            // SwitchTo.
            driver = _driver;
            _driver = null;
        }
        if (driver is null)
            return;
        Detach(driver);
        driver.Disconnect();
        (driver as IDisposable)?.Dispose();
    }
}
