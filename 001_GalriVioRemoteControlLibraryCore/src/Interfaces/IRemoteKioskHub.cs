using System.Threading.Tasks;
using GalriVio.RemoteControlLibrary.Core.Constants;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.RemoteControlLibrary.Core.Interfaces;

/// <summary>SignalR hub contract (path constant <see cref="RemoteControlEndPoints.HubPath"/>)</summary>
public interface IRemoteKioskHub
{
	/// <summary>Replace the kiosk's published remote control snapshot.</summary>
	Task PublishState(KioskState state);

	/// <summary>Acknowledge remote control execution with accept or reject and optional reason.</summary>
	Task ReportCommandResult(CommandResult result);
}
