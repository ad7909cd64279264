#pragma warning disable S6605

namespace GalriVio.Client.AppInformationLibrary.Interfaces;

/// <summary>
/// Mevcut ekran (route) değiştiğinde bildirim yayar; dinleyenler yeni route'u alır.
/// </summary>
public interface IScreenRouteNotifier
{
  /// <summary>
  /// The argument is the new route. The event is null when there are no subscribers, so raise it
  /// through a null check.
  /// </summary>
  event EventHandler<string>? RouteChanged;
}
