/*
 * Minimal identity of a SignalR client: its endpoint and its user ID.
 */
namespace TennisPadel_ClientServerShared.SignalR;

public interface IClientBase
{
    string Endpoint { get; }
    string UserId { get; }
}
