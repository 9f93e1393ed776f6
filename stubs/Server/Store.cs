// Stand-in for the app's server storage: matches, scores, write permissions and device pairs,
// kept in memory per player id (partition). Every method is one storage API call.
using System.Text.Json;
using TennisPadelApi.Structures.Request;
using TennisPadelApi.Structures.Response;

namespace TennisPadel.Server;

public class Store
{
    private class Pair
    {
        public string AppId1 = "";
        public string AppId2 = "";
        public string PlayerId = "";
        public string Name = "";
        public bool Joins(string appId, string otherAppId) =>
            (AppId1 == appId && AppId2 == otherAppId) || (AppId1 == otherAppId && AppId2 == appId);
    }

    private readonly object gate = new();
    private readonly List<RetrieveMatch> matches = new();
    private readonly List<Score> scores = new();
    private readonly Dictionary<string, HashSet<string>> writers = new();
    private readonly List<Pair> pairs = new();

    private RetrieveMatch Find(string playerId, string matchId) =>
        matches.FirstOrDefault(m => m.PlayerId == playerId && m.MatchId == matchId);

    public bool HasWritePermissions(string playerId, string appId)
    {
        lock (gate) { return writers.TryGetValue(playerId, out var apps) && apps.Contains(appId); }
    }

    public bool AddWritePermissions(string playerId, string callerAppId, string appIdToAdd)
    {
        lock (gate)
        {
            if (!HasWritePermissions(playerId, callerAppId)) { return false; }
            writers[playerId].Add(appIdToAdd);
            return true;
        }
    }

    public bool CreateMatch(string playerId, string appId, CreateMatch m)
    {
        lock (gate)
        {
            if (string.IsNullOrWhiteSpace(m.MatchId) || Find(playerId, m.MatchId) != null) { return false; }
            if (!writers.ContainsKey(playerId)) { writers[playerId] = new HashSet<string> { appId }; }
            matches.Add(new RetrieveMatch
            {
                PlayerId = playerId, MatchId = m.MatchId, MatchType = m.MatchType ?? "", OwnerAppId = appId,
                Player1_1 = m.Player1_1, Player1_2 = m.Player1_2, Player2_1 = m.Player2_1, Player2_2 = m.Player2_2,
                WinDirectlyOn50 = m.WinDirectlyOn50, Sets = m.Sets, TieBreak = m.TieBreak,
                SideChangeRule = m.SideChangeRule ?? "", StartTime = m.StartTime,
            });
            return true;
        }
    }

    public RetrieveMatch RetrieveMatch(string playerId, string matchId)
    {
        lock (gate) { return Find(playerId, matchId); }
    }

    public List<RetrieveMatch> RetrieveMatches(string playerId, SkipTakeRequest page)
    {
        lock (gate) { return Page(matches.Where(m => m.PlayerId == playerId), page); }
    }

    public bool UpdateMatchSettings(string playerId, UpdateMatch u)
    {
        lock (gate)
        {
            var m = Find(playerId, u.MatchId);
            if (m == null) { return false; }
            if (u.MatchType != null) { m.MatchType = u.MatchType; }
            if (u.Player1_1 != null) { m.Player1_1 = u.Player1_1; }
            if (u.Player1_2 != null) { m.Player1_2 = u.Player1_2; }
            if (u.Player2_1 != null) { m.Player2_1 = u.Player2_1; }
            if (u.Player2_2 != null) { m.Player2_2 = u.Player2_2; }
            if (u.StartTime != null) { m.StartTime = u.StartTime; }
            if (u.WinDirectlyOn50 != null) { m.WinDirectlyOn50 = u.WinDirectlyOn50.Value; }
            if (u.Sets != null) { m.Sets = u.Sets.Value; }
            if (u.TieBreak != null) { m.TieBreak = u.TieBreak.Value; }
            if (u.SideChangeRule != null) { m.SideChangeRule = u.SideChangeRule; }
            return true;
        }
    }

    public bool EndMatch(string playerId, string matchId)
    {
        lock (gate)
        {
            var m = Find(playerId, matchId);
            if (m == null) { return false; }
            m.EndTime = DateTimeOffset.Now;
            return true;
        }
    }

    public bool DeleteMatch(string playerId, string matchId)
    {
        lock (gate)
        {
            scores.RemoveAll(s => s.PlayerId == playerId && s.MatchId == matchId);
            return matches.RemoveAll(m => m.PlayerId == playerId && m.MatchId == matchId) > 0;
        }
    }

    public bool WriteScore(string playerId, WriteScore w)
    {
        lock (gate)
        {
            if (Find(playerId, w.MatchId) == null || string.IsNullOrWhiteSpace(w.PointId)) { return false; }
            scores.Add(new Score
            {
                PlayerId = playerId, ScoreId = w.PointId, MatchId = w.MatchId, PointTime = DateTimeOffset.Now,
                Point = w.Name, Point2 = w.Name2,
                Game = w.Game ? w.Name : null, Game2 = w.Game ? w.Name2 : null,
                Set = w.Set ? w.Name : null, Set2 = w.Set ? w.Name2 : null,
                Against = w.Against, Against2 = w.Against2,
                PointsGamesSetsP1P2AfterPoint = w.PointsGamesSetsP1P2AfterPoint,
                TieBreak = w.TieBreak, TieBreakAfterPoint = w.TieBreakAfterPoint,
                Server = w.Server, ServerAfterPoint = w.ServerAfterPoint,
                PlayersAreOnStartingSide = w.PlayersAreOnStartingSide,
                PlayersAreOnStartingSideAfterPoint = w.PlayersAreOnStartingSideAfterPoint,
            });
            return true;
        }
    }

    public bool UndoScore(string playerId, string pointId)
    {
        lock (gate) { return scores.RemoveAll(s => s.PlayerId == playerId && s.ScoreId == pointId) > 0; }
    }

    public List<Score> RetrieveMatchScores(string playerId, string matchId)
    {
        lock (gate) { return scores.Where(s => s.PlayerId == playerId && s.MatchId == matchId).ToList(); }
    }

    public List<Score> RetrieveAllScores(string playerId, SkipTakeRequest page)
    {
        lock (gate) { return Page(scores.Where(s => s.PlayerId == playerId), page); }
    }

    public bool CopyMatchWithScores(string playerId, CopyScores copy)
    {
        lock (gate)
        {
            var source = Find(copy.SourcePlayerId, copy.SourceMatchId);
            if (source == null || Find(playerId, copy.TargetMatchId) != null) { return false; }
            var target = Copy(source);
            target.PlayerId = playerId;
            target.MatchId = copy.TargetMatchId;
            matches.Add(target);
            foreach (var s in scores.Where(s => s.PlayerId == source.PlayerId && s.MatchId == source.MatchId).ToList())
            {
                var c = Copy(s);
                c.PlayerId = playerId;
                c.MatchId = copy.TargetMatchId;
                scores.Add(c);
            }
            return true;
        }
    }

    public bool UpsertPair(string playerId, string appId, UpsertPair u)
    {
        lock (gate)
        {
            if (string.IsNullOrWhiteSpace(u.OtherAppId) || u.OtherAppId == appId) { return false; }
            var pair = pairs.FirstOrDefault(p => p.Joins(appId, u.OtherAppId));
            if (pair == null)
            {
                pair = new Pair { AppId1 = appId, AppId2 = u.OtherAppId };
                pairs.Add(pair);
            }
            pair.PlayerId = string.IsNullOrWhiteSpace(u.PairPlayerId) ? playerId : u.PairPlayerId;
            pair.Name = u.PairName;
            return true;
        }
    }

    public bool DeletePair(string appId, DeletePair d)
    {
        lock (gate) { return pairs.RemoveAll(p => p.Joins(appId, d.OtherAppId) && p.PlayerId == d.PairPlayerId) > 0; }
    }

    public List<RetrievePairs> RetrievePairs(string appId)
    {
        lock (gate)
        {
            return pairs.Where(p => p.AppId1 == appId || p.AppId2 == appId)
                .Select(p => new RetrievePairs { PlayerId = p.PlayerId, PairName = p.Name, AppId = p.AppId1 == appId ? p.AppId2 : p.AppId1 })
                .ToList();
        }
    }

    private static T Copy<T>(T row) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(row));

    private static List<T> Page<T>(IEnumerable<T> rows, SkipTakeRequest page) =>
        rows.Skip(page?.Skip ?? 0).Take(page?.Take ?? int.MaxValue).ToList();
}
