/*
 * SignalR client methods for exchanging a code, match info and start notices between users.
 */
namespace TennisPadel_ClientServerShared.SignalR;

public interface IConnectClient
{
    Task SendCode(string code, string requestedUser);
    Task SendMatchInfo(string matchId, string playerId);
    Task NotifyStarted(string requestedUser);
}
