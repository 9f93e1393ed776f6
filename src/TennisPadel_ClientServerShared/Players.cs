/*
 * Names the two sides of a match, both as point owners and as team-map keys.
 */
namespace TennisPadel_ClientServerShared;

public enum Players
{
    Player1,
    Player2,
}
