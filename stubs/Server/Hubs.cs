// Stand-in for the server's two SignalR hubs. A connection's user is the X-NameSignalR header
// that both clients send.
using Microsoft.AspNetCore.SignalR;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;

namespace TennisPadel.Server;

public class HeaderUserIdProvider : IUserIdProvider
{
    public string GetUserId(HubConnectionContext connection) =>
        connection.GetHttpContext()?.Request.Headers["X-NameSignalR"].ToString();
}

/// <summary>/TPConnectHub: invitation codes, match info and "started" notices between devices.</summary>
public class ConnectHub : Hub<IConnectClient>
{
    public Task SendCode(string code) => Clients.Others.SendCode(code, Context.UserIdentifier);

    public Task SendMatchInfo(string requestedUserId, string matchId, string partitionKey) =>
        Clients.User(requestedUserId).SendMatchInfo(matchId, partitionKey);

    public Task NotifyStarted(string masterAppId) => Clients.User(masterAppId).NotifyStarted(Context.UserIdentifier);
}

/// <summary>/TPMatchHub: the events of one match, sent to the match's group.</summary>
public class MatchHub : Hub<IMatchClient>
{
    public Task JoinMatch(string matchId) => Groups.AddToGroupAsync(Context.ConnectionId, matchId);

    public Task AddPoint(string matchId, Players player) => Clients.Group(matchId).AddPoint(player, Context.UserIdentifier);

    public Task Undo(string matchId) => Clients.Group(matchId).Undo(Context.UserIdentifier);

    public Task SettingsChanged(string matchId) => Clients.Group(matchId).SettingsChanged(Context.UserIdentifier);

    public Task Ping(string matchId) => Clients.Group(matchId).Ping(Context.UserIdentifier);

    public Task Pong(string pingSenderId) => Clients.User(pingSenderId).Pong(Context.UserIdentifier);
}
