using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AppInformationLibrary.Diagnostics;

/// <summary>
/// ILogger → Trace.WriteLine köprüsü. Böylece Microsoft.Extensions.Logging mesajları da
/// Trace dinleyicilerine (ör. DebugFileSink) <c>[LOG:&lt;seviye&gt;] &lt;kategori&gt;: ...</c> satırı olarak düşer.
///
/// Seviye filtresi: varsayılan en düşük seviye Information; altındaki mesajlar yazılmaz.
/// </summary>
public sealed class TraceLoggerProvider : ILoggerProvider, IDisposable
{
  private readonly LogLevel _minLevel;

  public TraceLoggerProvider(LogLevel minLevel = LogLevel.Information)
  {
    _minLevel = minLevel;
  }

  public void Dispose()
  {
  }

  public ILogger CreateLogger(string categoryName) => new TraceLogger(categoryName, _minLevel);

  private sealed class TraceLogger : ILogger
  {
    private readonly string _category;
    private readonly LogLevel _minLevel;

    public TraceLogger(string category, LogLevel minLevel)
    {
      // "GalriVio.Client.AppInformationLibrary.PeerResolver" → "PeerResolver" only (readability)
      var lastDot = category.LastIndexOf('.');
      // A category with no dot, or one ending in '.', is kept whole, e.g. "A.B." stays "A.B.".
      _category = lastDot >= 0 && lastDot < category.Length - 1 ? category[(lastDot + 1)..] : category;
      _minLevel = minLevel;
    }

    /// <summary>
    /// Scopes are not supported. Null means the caller has nothing to dispose.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) => null;

    /// <summary>
    /// A minimum level of None disables all output.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= _minLevel;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
      Func<TState, Exception?, string> formatter)
    {
      if (!IsEnabled(logLevel))
      {
        return;
      }

      try
      {
        var message = formatter(state, exception);
        // Only the outer exception's type and message are written. No stack trace or inner
        // exceptions appear.
        var line = exception != null
          ? $"[LOG:{logLevel}] {_category}: {message} | {exception.GetType().Name}: {exception.Message}"
          : $"[LOG:{logLevel}] {_category}: {message}";
        System.Diagnostics.Trace.WriteLine(line);
      }
      catch
      {
        // Trace yazmak istisna fırlatsa bile loglama çağıranı bozmasın
      }
    }
  }
}
