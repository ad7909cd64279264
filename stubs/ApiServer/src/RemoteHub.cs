// Part of the API stand-in (ApiStandIn.cs): the realtime hub hubs/remote (ASP.NET Core SignalR) that a
// kiosk joins with its kioskChannelId. The kiosk publishes its state and its command results here; the
// hub keeps the last state per channel for the operator and guest pages to read. The operator page joins
// with the code of its link (operatorCode, the kiosk's channel id in the links this stand-in hands out):
// it hears the kiosk's state (KioskState) and command results (CommandResult), and its commands
// (SendCommand) reach the kiosk as ExecuteCommand, in the operator's role.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace ApiServer;

internal sealed class RemoteHub(Store store) : Hub
{
    private static readonly ConcurrentDictionary<string, string> ChannelOfConnection = new();
    private static readonly ConcurrentDictionary<string, string> ChannelOfOperator = new();
    private static readonly ConcurrentDictionary<string, JsonElement> LastState = new();
    private const int OperatorRole = 1;

    public static bool IsOnline(string kioskChannelId) => ChannelOfConnection.Values.Contains(kioskChannelId);

    public static JsonElement? StateOf(string kioskChannelId) => LastState.TryGetValue(kioskChannelId, out var state) ? state : null;

    private static string OperatorsOf(string kioskChannelId) => "operators:" + kioskChannelId;

    public override async Task OnConnectedAsync()
    {
        var query = Context.GetHttpContext()?.Request.Query;
        if (query?["operatorCode"].ToString() is { Length: > 0 } code)
        {
            if (store.Find("kiosk", code) is null)
            {
                Context.Abort();
                return;
            }
            ChannelOfOperator[Context.ConnectionId] = code;
            await Groups.AddToGroupAsync(Context.ConnectionId, OperatorsOf(code));
            // A new remote joins: the kiosk publishes its state again.
            await Clients.Group(code).SendAsync("RequestState");
            await base.OnConnectedAsync();
            return;
        }

        string channel = query?["kioskChannelId"].ToString() ?? "";
        ChannelOfConnection[Context.ConnectionId] = channel;
        await Groups.AddToGroupAsync(Context.ConnectionId, channel);
        await base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        ChannelOfConnection.TryRemove(Context.ConnectionId, out _);
        ChannelOfOperator.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }

    public async Task PublishState(JsonElement state)
    {
        if (ChannelOfConnection.TryGetValue(Context.ConnectionId, out var channel))
        {
            LastState[channel] = state.Clone();
            await Clients.Group(OperatorsOf(channel)).SendAsync("KioskState", state);
        }
    }

    public async Task ReportCommandResult(JsonElement result)
    {
        Console.WriteLine($"[remote] command result from {ChannelOfConnection.GetValueOrDefault(Context.ConnectionId)}: {result.GetRawText()}");
        if (ChannelOfConnection.TryGetValue(Context.ConnectionId, out var channel))
            await Clients.Group(OperatorsOf(channel)).SendAsync("CommandResult", result);
    }

    /// <summary>The operator's command (a RemoteCommand), delivered to the kiosk as the operator's (RemoteRole.Operator).</summary>
    public async Task SendCommand(JsonObject command)
    {
        if (!ChannelOfOperator.TryGetValue(Context.ConnectionId, out var channel))
            return;
        command["role"] = OperatorRole;
        await Clients.Group(channel).SendAsync("ExecuteCommand", command);
    }
}
