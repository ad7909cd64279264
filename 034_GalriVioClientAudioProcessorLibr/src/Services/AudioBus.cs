/*
 * Plays several local audio files at once, each under its own Guid, by opening the file as a read
 * stream, wrapping it in a Plugin.Maui.Audio player and keeping player, stream, cancellation
 * source and channel together in one concurrent table. Stop removes an entry and releases its
 * disposables; StopAll, Dispose and the timed auto-cleanup all go through it.
 */
using GalriVio.Client.AudioProcessorLibrary.Enums;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using Plugin.Maui.Audio;
using System.Collections.Concurrent;

namespace GalriVio.Client.AudioProcessorLibrary.UI.MAUI.Services;

/// <summary>
/// Çok süreli ve aynı anda duyulabilir çalma altyapısıdır.
/// </summary>
public class AudioBus : IAudioBus, IDisposable
{
	private readonly IAudioManager _audioManager;
	private readonly ConcurrentDictionary<Guid, (IAudioPlayer player, Stream stream, CancellationTokenSource cts, AudioChannel channel)> _players = new();

	public AudioBus(IAudioManager audioManager)
	{
		_audioManager = audioManager;
	}

	public async Task<Guid> PlayAsync(AudioLocalEntity audio, bool loop = false, float volume = 1f, AudioChannel channel = AudioChannel.Effect)
	{
		if (audio is null) throw new ArgumentNullException(nameof(audio));
		if (string.IsNullOrWhiteSpace(audio.LocalPath))
			throw new ArgumentException("Audio.LocalPath boş olamaz.", nameof(audio));

		var file = File.Open(audio.LocalPath!, FileMode.Open, FileAccess.Read, FileShare.Read);
		var id = Guid.NewGuid();
		var cts = new CancellationTokenSource();

		try
		{
			var player = _audioManager.CreatePlayer(file);
			player.Loop = loop;
			player.Volume = Math.Clamp(volume, 0f, 1f);

			if (!_players.TryAdd(id, (player, file, cts, channel)))
			{
				file.Dispose();
				player.Dispose();
				cts.Dispose();
				throw new InvalidOperationException("Player kayıt edilirken hata oluştu.");
			}

			player.Play();

			// Duration biliniyorsa otomatik temizleme
			if (audio.Duration > TimeSpan.Zero && !loop)
				_ = AutoDisposeAfterAsync(id, audio.Duration, cts.Token);

			return id;
		}
		catch
		{
			cts.Cancel();
			cts.Dispose();
			file.Dispose();
			throw;
		}
		finally
		{
			await Task.CompletedTask;
		}
	}

	public void Stop(Guid id)
	{
		// TryRemove lets only one caller dispose an entry, so a manual Stop racing the timed
		// cleanup releases resources once.
		if (_players.TryRemove(id, out var entry))
		{
			// Cancelling first ends any pending AutoDisposeAfterAsync delay, so it returns without
			// calling Stop.
			try { entry.cts.Cancel(); } catch { /* ignore */ }
			try { entry.player.Stop(); } catch { /* ignore */ }
			entry.player.Dispose();
			entry.stream.Dispose();
			entry.cts.Dispose();
		}
	}

	public void StopAll(AudioChannel? channel = null)
	{
		foreach (var kv in _players)
		{
			// A null channel matches every entry.
			if (channel is not null && kv.Value.channel != channel)
				continue;

			Stop(kv.Key);
		}
	}

	public void SetVolume(Guid id, float volume)
	{
		if (_players.TryGetValue(id, out var entry))
		{
			// Unknown ids are ignored; a volume of 1.5, for example, is clamped to 1.
			try { entry.player.Volume = Math.Clamp(volume, 0f, 1f); } catch { /* ignore */ }
		}
	}

	public bool IsPlaying(Guid id) =>
		_players.TryGetValue(id, out var entry) && entry.player.IsPlaying;

	public void Dispose()
	{
		StopAll();
	}

	private async Task AutoDisposeAfterAsync(Guid id, TimeSpan duration, CancellationToken ct)
	{
		try
		{
			await Task.Delay(duration, ct).ConfigureAwait(false);
		}
		catch (TaskCanceledException) { return; }

		// Durdurma/temizleme
		Stop(id);
	}
}
