/*
 * SignalR client methods for one match: join and leave, notices of points, undo and settings
 * changes carrying the notifier's user ID, and a ping and pong pair.
 */
namespace TennisPadel_ClientServerShared.SignalR;

public interface IMatchClient
{
    Task JoinMatch(string matchId);
    Task LeaveMatch(string matchId);
    Task AddPoint(Players player, string notifierUserId);
    Task Undo(string notifierUserId);
    Task SettingsChanged(string notifierUserId);
    Task Ping(string requestedUserId);
    Task Pong(string pongSenderUserId);
}
