/*
 * Asynchronous storage operations for matches, scores, device pairs and write permissions. Most of
 * them report success as a bool, while the retrieval methods return the shared request and
 * response structures.
 */
using TennisPadelApi.Structures.Request;
using TennisPadelApi.Structures.Response;

namespace TennisPadel_ClientServerShared;

public interface IStorageFunctions
{
    string PlayerId { get; }
    string AppId { get; }
    Task<bool> AddWritePermissions(string appIdToAdd);
    Task<bool> HasWritePermissions(string appId);
    Task<bool> CopyMatchWithScores(string sourceMatchId, string targetMatchId, string sourcePlayerId);
    /// <summary>
    /// players maps each side, Player1 and Player2, to its Team, and startTime is nullable.
    /// </summary>
    Task<bool> CreateMatch(string matchId, string matchType, Dictionary<Players, Team> players, bool winDirectlyOn50, bool sets, bool tieBreak, DateTimeOffset? startTime);
    Task<bool> DeleteMatch(string matchId);
    Task<bool> DeletePair(string playerId, string otherAppId);
    Task<bool> EndMatch(string matchId); 
    /// <summary>
    /// Paging defaults to skip 0 and take int.MaxValue, so a call with no arguments asks for every
    /// score; RetrieveMatches uses the same defaults.
    /// </summary>
    Task<List<Score>> RetrieveAllScores(int skip = 0, int take = int.MaxValue); 
    Task<RetrieveMatch> RetrieveMatch(string matchId, bool exceptionOnEmptyContent); 
    Task<List<Score>> RetrieveMatchScores(string matchId); 
    Task<List<RetrieveMatch>> RetrieveMatches(int skip = 0, int take = int.MaxValue);
    Task<List<RetrievePairs>> RetrievePairs();
    Task<bool> UpdateMatchSettings(string matchId, bool winDirectlyOn50, bool sets, bool tieBreak, string sideChangeRule);
    Task<bool> UpsertPair(string pairPlayerId, string pairName, string otherAppId);
    Task<bool> UndoScore(string pointId); 
    Task<bool> WriteScore(WriteScore writeScore);
}
