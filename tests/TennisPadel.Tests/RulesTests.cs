/*
 * Drives the scoring in Rules point by point through RecordingStorage. It checks points, games,
 * sets, server, sides, tie-break, undo and reloading from stored scores. Add calls AddPoint
 * repeatedly and returns the flags of the last point. Score flattens both players' points, games
 * and sets into one string, so a whole state is compared in one assertion. Each test builds its
 * own Rules and storage, so no state carries between tests.
 */
using Microsoft.Extensions.Logging.Abstractions;
using TennisPadel_ClientServerShared;
using TennisPadelBL;
using Xunit;
using static TennisPadel_ClientServerShared.Players;

namespace TennisPadel.Tests;

public class RulesTests
{
    /// <summary>
    /// Returns null when points is zero, because the loop never runs. AddPoint is blocked on with
    /// Result, so a failure surfaces wrapped in an AggregateException.
    /// </summary>
    private static Rules.Flags Add(Rules rules, Players player, int points = 1)
    {
        Rules.Flags flags = null;
        for (int i = 0; i < points; i++) { flags = rules.AddPoint(player, false, null).Result; }
        return flags;
    }

    /// <summary>
    /// Layout is "P1points P1games P1sets | P2points P2games P2sets". For example, after Player1
    /// wins one love game it reads "0 1 0 | 0 0 0".
    /// </summary>
    private static string Score(Rules rules) =>
        $"{rules.PlayerScores[Player1].Points} {rules.PlayerScores[Player1].Games} {rules.PlayerScores[Player1].Sets} | " +
        $"{rules.PlayerScores[Player2].Points} {rules.PlayerScores[Player2].Games} {rules.PlayerScores[Player2].Sets}";

    [Fact]
    public void PointsCountFifteenThirtyFortyAndTheFourthWinsTheGame()
    {
        var storage = new RecordingStorage();
        var rules = RecordingStorage.NewGame("Anna", "Bo", storage: storage);
        Add(rules, Player1, 3);
        Assert.Equal("40 0 0 | 0 0 0", Score(rules));
        Assert.Equal("40 - 0", rules.PointsString);
        // The fourth point wins the game, resets both players' points to zero and hands the serve
        // to Player2.
        var flags = Add(rules, Player1);
        Assert.True(flags.GameWon);
        Assert.True(flags.ServerChanged);
        Assert.Equal("0 1 0 | 0 0 0", Score(rules));
        Assert.Equal(Player2, rules.Server);
        // Every point is written, the game-winning one included, and index 3 is that fourth point.
        // Its after-point score separates the players with " - ", not the " | " used by Score.
        Assert.Equal(4, storage.Written.Count);
        Assert.True(storage.Written[3].Game);
        Assert.Equal("0 1 0 - 0 0 0", storage.Written[3].PointsGamesSetsP1P2AfterPoint);
        Assert.Equal("Anna", storage.Written[3].Server);
        Assert.Equal("Bo", storage.Written[3].ServerAfterPoint);
    }

    [Fact]
    public void DeuceAndAdvantageNeedTwoPointsInARow()
    {
        var rules = RecordingStorage.NewGame("Anna", "Bo");
        Add(rules, Player1, 3);
        Add(rules, Player2, 3);
        // Three points each gives the deuce text.
        Assert.Equal("Tasan", rules.PointsString);
        Add(rules, Player1);
        Assert.Equal("Etu Anna", rules.PointsString);
        // During advantage only the leading player gets a text, and the other gets an empty
        // string.
        Assert.Equal("Etu", rules.GetPointsString(Player1));
        Assert.Equal("", rules.GetPointsString(Player2));
        Add(rules, Player2);
        Assert.Equal("Tasan", rules.PointsString);
        // Back at deuce, one point only gives advantage again, and the second point in a row wins.
        Assert.False(Add(rules, Player2).GameWon);
        Assert.True(Add(rules, Player2).GameWon);
        Assert.Equal("0 0 0 | 0 1 0", Score(rules));
    }

    [Fact]
    public void GoldenPointDecidesTheGameAtFortyAll()
    {
        var rules = RecordingStorage.NewGame("Anna", "Bo", goldenPoint: true);
        Add(rules, Player1, 3);
        Add(rules, Player2, 3);
        // With golden point, 40-all is not deuce, and the very next point decides the game.
        Assert.Equal("Golden - point", rules.PointsString);
        Assert.Equal("GP", rules.GetPointsString(Player1));
        Assert.True(Add(rules, Player2).GameWon);
    }

    [Fact]
    public void SixGamesWinASetOnlyWithATwoGameLead()
    {
        var rules = RecordingStorage.NewGame("Anna", "Bo", tieBreak: false);
        // Five alternating love games each bring the set to 5-5.
        for (int i = 0; i < 5; i++) { Add(rules, Player1, 4); Add(rules, Player2, 4); }
        // Without tie-break, 6-5 does not win the set; 7-5 does, and it resets games for both
        // players.
        Assert.False(Add(rules, Player1, 4).SetWon);
        Assert.Equal("0 6 0 | 0 5 0", Score(rules));
        Assert.True(Add(rules, Player1, 4).SetWon);
        Assert.Equal("0 0 1 | 0 0 0", Score(rules));

        // With sets off, games keep counting past six: 28 straight points give 7-0 in games and no
        // set.
        var noSets = RecordingStorage.NewGame("Anna", "Bo", sets: false);
        Add(noSets, Player1, 4 * 7);
        Assert.Equal("0 7 0 | 0 0 0", Score(noSets));
    }

    [Fact]
    public void TieBreakAtSixAllCountsSinglePointsAndChangesServerAndSides()
    {
        var rules = RecordingStorage.NewGame("Anna", "Bo");
        // Six love games each reach 6-6, which with tie-break on starts a tie-break. The player
        // serving at that moment is recorded as TieBreakFirstServer.
        for (int i = 0; i < 6; i++) { Add(rules, Player1, 4); Add(rules, Player2, 4); }
        Assert.True(rules.TieBreak);
        var first = rules.Server;
        Assert.Equal(first, rules.TieBreakFirstServer);
        var sides = rules.PlayersAreOnStartSides;

        // Tie-break points count 1, 2, 3 instead of 15, 30, 40. The first tie-break point changes
        // the server, and the second does not.
        Assert.True(Add(rules, Player1).ServerChanged);
        Assert.Equal("1 6 0 | 0 6 0", Score(rules));
        Assert.Equal(first.Other(), rules.Server);
        Assert.False(Add(rules, Player1).ServerChanged);
        // Three more points make 5-0. Player2's point, the sixth of the tie-break at 5-1, changes
        // sides.
        Add(rules, Player1, 3);
        Assert.True(Add(rules, Player2).SideChanged);
        Assert.Equal(!sides, rules.PlayersAreOnStartSides);

        // At 6-1 the set is not yet won. The next point, at 7-1, wins it, ends the tie-break and
        // resets games to 0.
        Assert.False(Add(rules, Player1).SetWon);
        var flags = Add(rules, Player1);
        Assert.True(flags.SetWon);
        Assert.False(rules.TieBreak);
        Assert.Equal("0 0 1 | 0 0 0", Score(rules));
        // After the tie-break, the player other than its first server serves.
        Assert.Equal(first.Other(), rules.Server);
    }

    [Fact]
    public void SideChangeRuleDecidesAfterWhichGamesSidesChange()
    {
        var normal = RecordingStorage.NewGame("Anna", "Bo");
        // Under the default rule, sides change after the first game, not after the second, and
        // again after the third.
        Assert.True(Add(normal, Player1, 4).SideChanged);
        Assert.False(normal.PlayersAreOnStartSides);
        Assert.False(Add(normal, Player1, 4).SideChanged);
        Assert.True(Add(normal, Player1, 4).SideChanged);
        Assert.True(normal.PlayersAreOnStartSides);

        var none = RecordingStorage.NewGame("Anna", "Bo", sideChange: Constants.NO_SIDECHANGE);
        // With NO_SIDECHANGE none of three games changes sides, so the players stay on their
        // starting sides.
        Assert.DoesNotContain(Enumerable.Range(0, 3), _ => Add(none, Player1, 4).SideChanged);
        Assert.True(none.PlayersAreOnStartSides);

        // With the rule "3", the first two games keep sides and the third changes them.
        var everyThird = RecordingStorage.NewGame("Anna", "Bo", sideChange: "3");
        Assert.False(Add(everyThird, Player1, 4).SideChanged);
        Assert.False(Add(everyThird, Player1, 4).SideChanged);
        Assert.True(Add(everyThird, Player1, 4).SideChanged);
    }

    [Fact]
    public void DoublesServeInTurnAcrossBothTeams()
    {
        var rules = RecordingStorage.NewGame("Anna+Bea", "Cid+Dan");
        var servers = new List<string> { rules.ServerName };
        for (int i = 0; i < 4; i++)
        {
            Add(rules, Player1, 4);
            servers.Add(rules.ServerName);
        }
        // Serve rotates across teams and within each team: Anna, Cid, Bea, Dan, then Anna again.
        Assert.Equal(new[] { "Anna", "Cid", "Bea", "Dan", "Anna" }, servers);
    }

    [Fact]
    public void UndoRestoresTheStateBeforeThePointAndRemovesItFromStorage()
    {
        var storage = new RecordingStorage();
        var rules = RecordingStorage.NewGame("Anna", "Bo", storage: storage);
        Add(rules, Player1, 3);
        Add(rules, Player1);
        string pointId = storage.Written[3].PointId;
        // Undoing the game-winning point brings back 40-0, Player1 serving and the starting sides.
        // UndoScore receives exactly that point's id.
        rules.Undo(false, null).Wait();
        Assert.Equal("40 0 0 | 0 0 0", Score(rules));
        Assert.Equal(Player1, rules.Server);
        Assert.True(rules.PlayersAreOnStartSides);
        Assert.Equal(new[] { pointId }, storage.Undone);
        // One history entry remains for each of the three points still standing.
        Assert.Equal(3, rules.History.Count);
    }

    [Fact]
    public void InitWithMatchIdRebuildsTheMatchFromStoredScores()
    {
        var storage = new RecordingStorage();
        var rules = RecordingStorage.NewGame("Anna+Bea", "Cid+Dan", storage: storage);
        Add(rules, Player1, 4);
        Add(rules, Player2, 3);
        Add(rules, Player1, 3);

        // Rebuilt from the same storage's match and scores, it must equal the live game in score,
        // server, sides and history length. Here the live score is "40 1 0 | 40 0 0", and one undo
        // on the rebuilt game gives "30 1 0 | 40 0 0".
        var rebuilt = Rules.InitWithMatchId("M1", storage, NullLoggerFactory.Instance).Result;
        Assert.Equal(Score(rules), Score(rebuilt));
        Assert.Equal(rules.ServerName, rebuilt.ServerName);
        Assert.Equal(rules.PlayersAreOnStartSides, rebuilt.PlayersAreOnStartSides);
        Assert.Equal(rules.History.Count, rebuilt.History.Count);
        rebuilt.Undo(false, null).Wait();
        Assert.Equal("30 1 0 | 40 0 0", Score(rebuilt));

        // A match that has an end time is not resumed, and InitWithMatchId returns null.
        storage.Match.EndTime = DateTimeOffset.Now;
        Assert.Null(Rules.InitWithMatchId("M1", storage, NullLoggerFactory.Instance).Result);

        var notStarted = new RecordingStorage();
        RecordingStorage.NewGame("Anna", "Bo", storage: notStarted);
        // With no stored points, the rebuilt game starts on the starting sides.
        Assert.True(Rules.InitWithMatchId("M1", notStarted, NullLoggerFactory.Instance).Result.PlayersAreOnStartSides);

        var oneGame = new RecordingStorage();
        Add(RecordingStorage.NewGame("Anna+Bea", "Cid+Dan", storage: oneGame), Player1, 4);
        var reloaded = Rules.InitWithMatchId("M1", oneGame, NullLoggerFactory.Instance).Result;
        // After one doubles game, the reloaded game has Cid serving, and the next game moves on to
        // Bea, so the rotation carries across the reload.
        Assert.Equal("Cid", reloaded.ServerName);
        Add(reloaded, Player1, 4);
        Assert.Equal("Bea", reloaded.ServerName);
    }

    [Fact]
    public void APointThatIsNotStoredIsUndone()
    {
        var storage = new RecordingStorage { WriteResult = false };
        var rules = RecordingStorage.NewGame("Anna", "Bo", storage: storage);
        // With WriteResult false the write fails. The exception, or its inner one when wrapped by
        // Result, must carry the undo message. The score is back at 0-0 and nothing is left to
        // undo.
        var error = Assert.ThrowsAny<Exception>(() => Add(rules, Player1));
        Assert.Contains("undoed", error.InnerException?.Message ?? error.Message);
        Assert.Equal("0 0 0 | 0 0 0", Score(rules));
        Assert.False(rules.CanUndo());
    }
}
