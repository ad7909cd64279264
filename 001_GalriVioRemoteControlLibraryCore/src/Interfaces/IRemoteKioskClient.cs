using System.Threading.Tasks;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.RemoteControlLibrary.Core.Interfaces;

/// <summary>
/// SignalR client members the API may invoke on a registered kiosk.
/// </summary>
public interface IRemoteKioskClient
{
	/// <summary>
	/// Guest action execution (await before acknowledging the guest HTTP request when you own delivery):
	/// run the action and report accept/reject.
	/// </summary>
	Task ExecuteCommand(RemoteCommand command);

	/// <summary>
	/// Origin guest upload committed: the kiosk advanced play along and applied any video trim. Fire and forget;
	/// the guest shell refreshes and prompts the next file.
	/// </summary>
	Task GuestMediaReady(GuestMediaReady media);

	/// <summary>
	/// Whether any guest remote is currently attached to this kiosk.
	/// </summary>
	Task GuestClaimChanged(bool claimed);

	/// <summary>Kiosk re-publishes PublishState when asked (new guest client joins the channel).</summary>
	Task RequestState();
}
