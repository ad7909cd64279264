/*
 * Wraps a stored event entity in an EventArchiveItemModel, building a new model on every call.
 */
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class EventLocalEntityExtensions
{
    public static EventArchiveItemModel GetViewModel(this EventLocalEntity eventLocalEntity)
    {
        return new EventArchiveItemModel(eventLocalEntity);
    }
}
