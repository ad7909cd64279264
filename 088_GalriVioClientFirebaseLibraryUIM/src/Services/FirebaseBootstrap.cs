/*
 * Exposes a configured flag that only this class itself can set.
 */
using GalriVio.Client.FirebaseLibrary.UI.MAUI.Models;
using Microsoft.Extensions.Options;

namespace GalriVio.Client.FirebaseLibrary.UI.MAUI.Services;

internal static class FirebaseBootstrap
{
    public static bool IsConfigured { get; private set; }
}
