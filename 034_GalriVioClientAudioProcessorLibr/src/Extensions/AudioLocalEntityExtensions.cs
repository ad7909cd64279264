/*
 * Lets an AudioLocalEntity play or stop itself by resolving the shared IAudioBus from
 * ServiceHelper and forwarding the call; PlayAsync rejects a missing bus, a null entity or a blank
 * LocalPath first, and its returned Guid is the handle Stop needs.
 */
using GalriVio.Client.AudioProcessorLibrary.Enums;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.Client.AudioProcessorLibrary.UI.MAUI.Extensions;

/// <summary>
/// Doğrudan AudioLocalEntity üzerinden oynatma için uzantılar.
/// </summary>
public static class AudioLocalEntityExtensions
{
	public static async Task<Guid> PlayAsync(this AudioLocalEntity audio, bool loop = false, float volume = 1f)
	{
		var bus = ServiceHelper.GetService<IAudioBus>();
		if (bus is null) throw new ArgumentNullException(nameof(bus));
		if (audio is null) throw new ArgumentNullException(nameof(audio));
		if (string.IsNullOrWhiteSpace(audio.LocalPath))
			throw new InvalidOperationException("AudioLocalEntity.LocalPath tanımlı olmalıdır.");

		return await bus.PlayAsync(audio, loop, volume);
	}

	/// <summary>
	/// Stop does nothing when no IAudioBus is registered.
	/// </summary>
	public static void Stop(this AudioLocalEntity audio, Guid id) => ServiceHelper.GetService<IAudioBus>()?.Stop(id);
}
