// Part of the API stand-in (ApiStandIn.cs): the realtime hub hubs/remote (ASP.NET Core SignalR) that a
// kiosk joins with its kioskChannelId. The kiosk publishes its state and its command results here; the
// hub keeps the last state per channel for the operator and guest pages to read.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace ApiServer;

public sealed class RemoteHub : Hub
{
    private static readonly ConcurrentDictionary<string, string> ChannelOfConnection = new();
    private static readonly ConcurrentDictionary<string, JsonElement> LastState = new();

    public static bool IsOnline(string kioskChannelId) => ChannelOfConnection.Values.Contains(kioskChannelId);

    public static JsonElement? StateOf(string kioskChannelId) => LastState.TryGetValue(kioskChannelId, out var state) ? state : null;

    public override async Task OnConnectedAsync()
    {
        string channel = Context.GetHttpContext()?.Request.Query["kioskChannelId"].ToString() ?? "";
        ChannelOfConnection[Context.ConnectionId] = channel;
        await Groups.AddToGroupAsync(Context.ConnectionId, channel);
        await base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        ChannelOfConnection.TryRemove(Context.ConnectionId, out _);
        return base.OnDisconnectedAsync(exception);
    }

    public void PublishState(JsonElement state)
    {
        if (ChannelOfConnection.TryGetValue(Context.ConnectionId, out var channel))
            LastState[channel] = state.Clone();
    }

    public void ReportCommandResult(JsonElement result)
        => Console.WriteLine($"[remote] command result from {ChannelOfConnection.GetValueOrDefault(Context.ConnectionId)}: {result.GetRawText()}");
}
