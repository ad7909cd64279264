using System.Net.NetworkInformation;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.ApiClientLibrary.Services;

/// <summary>
/// İnternet bağlantı durumunu periyodik olarak kontrol eden ve durum değişikliklerini bildiren servis.
/// Bir arka plan işçisi (BackgroundService) değildir; kendi kontrol döngüsünü oluşturulurken Task.Run ile başlatır.
/// </summary>
public class InternetConnectivityService : IInternetConnectivityService
{
    private readonly ILogger<InternetConnectivityService> _logger;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Starts false, so a first check that finds a connection raises ConnectivityChanged(true). A
    /// first check that finds no connection raises nothing.
    /// </summary>
    private bool _previousConnectionStatus;
    private readonly TimeSpan _checkInterval = TimeSpan.FromSeconds(15);
    private CancellationTokenSource _cts;

    public bool IsConnected { get; private set; }

    public bool IsStartedWorking { get; private set; }

    /// <summary>
    /// Bağlantı durumu değiştiğinde tetiklenen olay.
    /// </summary>
    public event EventHandler<bool>? ConnectivityChanged;

    /// <summary>
    /// Checking starts at construction, with no separate start call.
    /// </summary>
    public InternetConnectivityService(ILogger<InternetConnectivityService> logger, IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _cts = new CancellationTokenSource();

        // BackgroundService değil, doğrudan kendi kontrolümüzde çalışacak şekilde bağımsız başlatıyoruz.
        _ = Task.Run(async () => await StartAsync(_cts.Token));
    }

    private async Task StartAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("İnternet bağlantı kontrol servisi başlatıldı. Kontrol aralığı: {Interval}", _checkInterval);

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                IsConnected = await CheckInternetConnectivityAsync(stoppingToken);

                // This is set only after a check has finished without throwing.
                IsStartedWorking = true;

                // The event fires only on a change from the last reported state, not on every
                // poll.
                if (_previousConnectionStatus != IsConnected)
                {
                    _logger.LogInformation("İnternet bağlantı durumu değişti: {PreviousStatus} -> {CurrentStatus}",
                        _previousConnectionStatus ? "Bağlı" : "Bağlı değil",
                        IsConnected ? "Bağlı" : "Bağlı değil");

                    _previousConnectionStatus = IsConnected;
                    ConnectivityChanged?.Invoke(this, IsConnected);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "İnternet bağlantısı kontrolü sırasında hata oluştu");
                // The status becomes false here without raising ConnectivityChanged or updating
                // the previous status.
                IsConnected = false;
            }
            await Task.Delay(_checkInterval, stoppingToken);
        }
    }

    /// <summary>
    /// İnternet bağlantısını kontrol eder
    /// </summary>
    /// <returns>Bağlantı durumu</returns>
    public async Task<bool> CheckInternetConnectivityAsync(CancellationToken cancellationToken)
    {
        // The HTTP probe runs only when both pings fail.
        if (CheckPingConnectivity())
        {
            return true;
        }

        return await CheckHttpConnectivityAsync(cancellationToken);
    }

    private bool CheckPingConnectivity()
    {
        try
        {
            using var ping = new Ping();
            // The setting GALRIVIO_CONNECTIVITY_PING_HOSTS (comma-separated; empty: no ping) replaces
            // the two DNS servers below, in that order.
            var hosts = Environment.GetEnvironmentVariable("GALRIVIO_CONNECTIVITY_PING_HOSTS")?
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (hosts != null)
            {
                return hosts.Any(host => ping.Send(host, 1000)?.Status == IPStatus.Success);
            }

            // Google DNS sunucusu IP'si
            var reply = ping.Send("8.8.8.8", 1000); // 1 saniye zaman aşımı

            if (reply != null && reply.Status == IPStatus.Success)
            {
                return true;
            }

            // Cloudflare DNS sunucusu IP'si
            reply = ping.Send("1.1.1.1", 1000); // 1 saniye zaman aşımı

            return reply?.Status == IPStatus.Success;
        }
        catch
        {
            return false;
        }
    }

    private async Task<bool> CheckHttpConnectivityAsync(CancellationToken cancellationToken)
    {
        try
        {
            // HttpClientFactory'den bir istemci alıyoruz.
            var client = _httpClientFactory.CreateClient();

            // Kısa zaman aşımı: bağlantı yoksa kontrol hızlıca başarısız olur.
            client.Timeout = TimeSpan.FromSeconds(5);

            // Headers set here apply to every request sent through this client instance.
            client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true, NoStore = true };

            // The setting GALRIVIO_CONNECTIVITY_URL replaces the web site checked.
            var url = Environment.GetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL") ?? "https://www.google.com";
            using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }
}
