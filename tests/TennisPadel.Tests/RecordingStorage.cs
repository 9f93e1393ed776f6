/*
 * An in-memory IStorageFunctions for the rules tests. WriteScore appends each point to Written.
 * UndoScore logs the id in Undone and removes that point. RetrieveMatchScores maps the remaining
 * writes back into Score objects, so a Rules instance can be rebuilt from what it wrote.
 * CreateMatch keeps the one Match that RetrieveMatch returns. NewGame builds a Rules through
 * InitializeNewGame against such a storage. The storage members these tests do not use throw
 * NotSupportedException.
 */
using Microsoft.Extensions.Logging.Abstractions;
using TennisPadel_ClientServerShared;
using TennisPadelApi.Structures.Request;
using TennisPadelApi.Structures.Response;
using TennisPadelBL;

namespace TennisPadel.Tests;

/// <summary>A storage that records the points it is given and can hand them back as stored scores.</summary>
public class RecordingStorage : IStorageFunctions
{
    /// <summary>
    /// Kept in write order, and RetrieveMatchScores hands points back in that same order.
    /// </summary>
    public List<WriteScore> Written { get; } = new();
    public List<string> Undone { get; } = new();
    public RetrieveMatch Match { get; set; }
    /// <summary>
    /// Returned by every WriteScore call. Setting it to false makes each write report failure,
    /// although the point is still recorded in Written.
    /// </summary>
    public bool WriteResult { get; set; } = true;

    public string PlayerId => "P";
    public string AppId => "A";

    public static Rules NewGame(string p1, string p2, bool sets = true, bool goldenPoint = false, bool tieBreak = true,
        string sideChange = "", RecordingStorage storage = null)
    {
        // A caller that passes no storage gets a fresh one it cannot inspect, so tests that check
        // writes pass their own.
        storage ??= new RecordingStorage();
        // Each name string is split on '+', so "Anna+Bea" gives a two-player team and "Anna" a
        // one-player team.
        var players = new Dictionary<Players, Team>
        {
            { Players.Player1, new Team(p1.Split('+')) },
            { Players.Player2, new Team(p2.Split('+')) },
        };
        // The match id is always "M1" and the type "Tennis". Blocking on Result keeps the tests
        // synchronous.
        return Rules.InitializeNewGame("M1", sets, goldenPoint, tieBreak, sideChange, "Tennis", players,
            NullLoggerFactory.Instance, storage).Result;
    }

    public Task<bool> WriteScore(WriteScore writeScore)
    {
        Written.Add(writeScore);
        return Task.FromResult(WriteResult);
    }

    public Task<bool> UndoScore(string pointId)
    {
        Undone.Add(pointId);
        // Removes every write carrying that id, so a later RetrieveMatchScores no longer returns
        // the undone point.
        Written.RemoveAll(w => w.PointId == pointId);
        return Task.FromResult(true);
    }

    /// <summary>The written points as the server hands them back.</summary>
    public Task<List<Score>> RetrieveMatchScores(string matchId) => Task.FromResult(Written.Select(w => new Score
    {
        ScoreId = w.PointId, MatchId = w.MatchId, Point = w.Name, Point2 = w.Name2, Against = w.Against,
        PointsGamesSetsP1P2AfterPoint = w.PointsGamesSetsP1P2AfterPoint, TieBreak = w.TieBreak,
        TieBreakAfterPoint = w.TieBreakAfterPoint, Server = w.Server, ServerAfterPoint = w.ServerAfterPoint,
        PlayersAreOnStartingSide = w.PlayersAreOnStartingSide,
        PlayersAreOnStartingSideAfterPoint = w.PlayersAreOnStartingSideAfterPoint,
    }).ToList());

    /// <summary>
    /// Ignores both arguments and returns whatever Match holds, which is null until CreateMatch has
    /// run.
    /// </summary>
    public Task<RetrieveMatch> RetrieveMatch(string matchId, bool exceptionOnEmptyContent) => Task.FromResult(Match);

    public Task<bool> CreateMatch(string matchId, string matchType, Dictionary<Players, Team> players, bool winDirectlyOn50, bool sets, bool tieBreak, DateTimeOffset? startTime)
    {
        // Replaces any earlier match. Tests can then change this object directly, for example by
        // setting EndTime, and RetrieveMatch will return the change.
        Match = new RetrieveMatch
        {
            MatchId = matchId, MatchType = matchType, Sets = sets, TieBreak = tieBreak, WinDirectlyOn50 = winDirectlyOn50,
            Player1_1 = players[Players.Player1].Name1, Player1_2 = players[Players.Player1].Name2,
            Player2_1 = players[Players.Player2].Name1, Player2_2 = players[Players.Player2].Name2,
        };
        return Task.FromResult(true);
    }

    public Task<bool> AddWritePermissions(string appIdToAdd) => throw new NotSupportedException();
    public Task<bool> HasWritePermissions(string appId) => throw new NotSupportedException();
    public Task<bool> CopyMatchWithScores(string sourceMatchId, string targetMatchId, string sourcePlayerId) => throw new NotSupportedException();
    public Task<bool> DeleteMatch(string matchId) => throw new NotSupportedException();
    public Task<bool> DeletePair(string playerId, string otherAppId) => throw new NotSupportedException();
    public Task<bool> EndMatch(string matchId) => throw new NotSupportedException();
    public Task<List<Score>> RetrieveAllScores(int skip = 0, int take = int.MaxValue) => throw new NotSupportedException();
    public Task<List<RetrieveMatch>> RetrieveMatches(int skip = 0, int take = int.MaxValue) => throw new NotSupportedException();
    public Task<List<RetrievePairs>> RetrievePairs() => throw new NotSupportedException();
    public Task<bool> UpdateMatchSettings(string matchId, bool winDirectlyOn50, bool sets, bool tieBreak, string sideChangeRule) => throw new NotSupportedException();
    public Task<bool> UpsertPair(string pairPlayerId, string pairName, string otherAppId) => throw new NotSupportedException();
}
