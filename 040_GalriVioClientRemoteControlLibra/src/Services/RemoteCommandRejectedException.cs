using System;

namespace GalriVio.Client.RemoteControlLibrary.Services;

/// <summary>
/// Thrown when a remote command cannot be fulfilled; <see cref="Reason"/> carries the cause.
/// </summary>
public sealed class RemoteCommandRejectedException : Exception
{
	/// <summary>
	/// Reason duplicates Message for handlers reporting the cause.
	/// </summary>
	public RemoteCommandRejectedException(string reason)
		: base(reason)
	{
		Reason = reason;
	}

	public string Reason { get; }
}
