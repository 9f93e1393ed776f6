/*
 * Tests drive a separate phone process through typed commands and check three things: what it
 * prints, the page fields that `show` lists, and the JSON storage file it writes. Each test starts
 * a phone on a new temporary storage file, and starting another phone on the same file acts as a
 * restart of the app. Server-side effects are checked through a StorageFunctions client built from
 * the phone's stored ids. All tests share the "App" collection, so the server fixture runs on the
 * app's API address for the whole run.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using TennisPadel_ClientServerShared;
using TennisPadelBL;
using TennisPadelBL.Storage;
using Xunit;

namespace TennisPadel.Tests;

/// <summary>The jobs of one phone, done on the phone stand-in against the server stand-in.</summary>
[Collection("App")]
public class AppJobTests
{
    /// <summary>
    /// Used both to check the format of the ids a phone creates and to make fresh ids, so matches
    /// made for another player never mix with this phone's own.
    /// </summary>
    private static readonly RandomStringGenerator Ids = RandomStringGenerator.Instance;

    /// <summary>
    /// Reads the file on every call, so it gives whatever the phone wrote last. Every value is a
    /// string: flags compare as "True" or "False", and lists appear as JSON text.
    /// </summary>
    public static Dictionary<string, string> Stored(PhoneProcess phone) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(phone.StorageFile));

    /// <summary>The server as this phone's player id and app id see it.</summary>
    public static StorageFunctions Server(PhoneProcess phone, string playerId = null) =>
        new(LocalStorage.API_URL, playerId ?? Stored(phone)["PartitionKey"], Stored(phone)["AppId"], NullLoggerFactory.Instance);

    /// <summary>
    /// Runs from any page because the first step opens the players page. WaitFor throws after 20
    /// seconds if the main page never appears, which fails the test at the point where the start
    /// went wrong.
    /// </summary>
    public static void StartGame(PhoneProcess phone, string team1 = "Anna", string team2 = "Bo")
    {
        // On a second call with the same names the add taps are refused as repeats; the call still
        // works because the team taps pick the players that already exist.
        phone.Do("open PlayersPage", $"set NewPlayer {team1}", "tap AddPlayerCommand", $"set NewPlayer {team2}", "tap AddPlayerCommand",
            $"tap AddPlayer1Command {team1}", $"tap AddPlayer2Command {team2}", "tap StartNewGameCommand");
        phone.WaitFor("PAGE: MainPage");
    }

    [Fact]
    public void StartCreatesTheIdsOnceAndShowsThePlayersPage()
    {
        using var phone = new PhoneProcess();
        var ids = Stored(phone);
        Assert.True(Ids.IsValidAppId(ids["AppId"]));
        Assert.True(Ids.IsValidPlayerId(ids["PartitionKey"]));
        Assert.Equal("Tennis", phone.Show()["MatchType"]);
        // Quitting explicitly before the restart keeps two processes off one storage file. The
        // later using-dispose does nothing because of the disposed flag.
        phone.Dispose();
        using var restarted = new PhoneProcess(phone.StorageFile);
        // The restarted phone must reuse both stored ids rather than make new ones.
        Assert.Equal(ids["AppId"], Stored(restarted)["AppId"]);
        Assert.Equal(ids["PartitionKey"], Stored(restarted)["PartitionKey"]);
    }

    [Fact]
    public void PlayersAreAddedAndRemovedAndEmptyOrRepeatedNamesRefused()
    {
        using var phone = new PhoneProcess();
        // The text after "set NewPlayer" is empty, so the add command is refused and its line
        // prints as disabled.
        Assert.Contains("disabled", phone.Do("set NewPlayer ", "tap AddPlayerCommand"));
        phone.Do("set NewPlayer Anna", "tap AddPlayerCommand", "set NewPlayer Bo", "tap AddPlayerCommand");
        // A name already in the list is refused in the same way.
        Assert.Contains("disabled", phone.Do("set NewPlayer Anna", "tap AddPlayerCommand"));
        phone.Do("tap RemovePlayerCommand Bo");
        var shown = phone.Show();
        Assert.Equal("Anna", shown["Players[0]"]);
        Assert.False(shown.ContainsKey("Players[1]"));
        // Removing a player also rewrites the stored list.
        Assert.Equal("[\"Anna\"]", Stored(phone)["Players"]);
    }

    [Fact]
    public void PlayersArePutIntoTwoTeamsOfAtMostTwo()
    {
        using var phone = new PhoneProcess();
        phone.Do("set NewPlayer Anna", "tap AddPlayerCommand", "set NewPlayer Bea", "tap AddPlayerCommand",
            "set NewPlayer Cid", "tap AddPlayerCommand", "set NewPlayer Dan", "tap AddPlayerCommand");
        phone.Do("tap AddPlayer1Command Cid", "tap AddPlayer1Command Dan", "set MatchType Padel");
        var shown = phone.Show();
        // Only team 1 is chosen by tapping here, yet the check expects the second player added to
        // appear first in team 2.
        Assert.Equal(("Cid", "Dan", "Bea"), (shown["Player1s[0]"], shown["Player1s[1]"], shown["Player2s[0]"]));
        Assert.Equal("Padel", shown["MatchType"]);
        phone.Do("tap RemovePlayer2Command Bea");
        // With that player removed from team 2, starting a game is refused.
        Assert.Contains("disabled", phone.Do("tap StartNewGameCommand"));
    }

    [Fact]
    public async Task ANewGameIsCreatedOnTheServerAndEndsTheRunningOne()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        string first = Stored(phone)["LatestMatchId"];
        Assert.Equal("Anna", (await Server(phone).RetrieveMatch(first, true)).Player1_1);
        phone.Tap("AddPointsPlayer1Command");
        // The queued "answer no" declines the question the start raises, so the page stays put and
        // the stored match id below is unchanged.
        Assert.DoesNotContain("PAGE: MainPage", phone.Do("open PlayersPage", "tap AddPlayer1Command Anna", "tap AddPlayer2Command Bo",
            "answer no", "tap StartNewGameCommand", "wait 1"));
        Assert.Equal(first, Stored(phone)["LatestMatchId"]);
        phone.Do("tap StartNewGameCommand");
        // No answer is queued here, and the test expects both the alert and the main page to
        // follow.
        phone.WaitFor("ALERT: Varmistus", "PAGE: MainPage");
        Assert.NotNull((await Server(phone).RetrieveMatch(first, true)).EndTime);
        // The earlier match now has an end time, and the server holds two matches for this player.
        Assert.Equal(2, (await Server(phone).RetrieveMatches()).Count);

        // Registers a second app id for the same player id, so the next start has to wait for
        // pairs until it is cancelled.
        await Server(phone).UpsertPair(Stored(phone)["PartitionKey"], "Kello", Ids.GetAppId());
        phone.Do("open PlayersPage", "tap AddPlayer1Command Anna", "tap AddPlayer2Command Bo", "tap StartNewGameCommand");
        phone.WaitFor("ALERT: Varmistus");
        Assert.Equal("True", phone.ShowUntil("WaitingForPairs", "True")["WaitingForPairs"]);
        phone.Do("tap CancelWaitingForPairs");
        phone.WaitFor("PAGE: MainPage");
    }

    [Fact]
    public async Task TheLastMatchIsResumedAfterARestartUnlessItIsGone()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        phone.Tap("AddPointsPlayer1Command");
        phone.Dispose();
        using (var restarted = new PhoneProcess(phone.StorageFile))
        {
            // One point was stored before the quit, so the restarted phone offers to resume, and
            // the score comes back as 15.
            Assert.Equal("True", restarted.Show()["ResumeLastMatchVisible"]);
            restarted.Do("tap ResumeLastMatchCommand");
            restarted.WaitFor("PAGE: MainPage");
            Assert.Equal("15", restarted.Show()["LeftPoints"]);
        }
        // Deleting the match on the server makes the next resume fail with an error alert.
        Assert.True(await Server(phone).DeleteMatch(Stored(phone)["LatestMatchId"]));
        using var again = new PhoneProcess(phone.StorageFile);
        again.Do("tap ResumeLastMatchCommand");
        again.WaitFor("ALERT: Virhe: Pelin aloittaminen ei onnistunut");
        // The option hides some time after the alert, so the page is shown again until it does.
        Assert.Equal("False", again.ShowUntil("ResumeLastMatchVisible", "False")["ResumeLastMatchVisible"]);
    }

    [Fact]
    public async Task PointsAreCountedStoredSpokenFeltAndShown()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        phone.Tap("AddPointsPlayer1Command");
        phone.Tap("AddPointsPlayer1Command");
        phone.Tap("AddPointsPlayer1Command");
        // Three points to the left side: 15, 30, 40 against 0.
        phone.WaitFor("SPEAK: 40  0");
        phone.Tap("AddPointsPlayer1Command");
        // The fourth point wins the game. The wait lasts until the serve announcement, the last of
        // the lines checked here, has been printed.
        string said = phone.WaitFor("VIBRATE", "SPEAK: Bo syöttää");
        Assert.Contains("SPEAK: Peli Anna. Pelit Anna 1 Bo 0", said);
        Assert.Contains("SPEAK: Puolenvaihto", said);
        Assert.Contains("SPEAK: Bo syöttää", said);
        var shown = phone.Show();
        Assert.Equal(("1", "0", "Vastakkaiset puolet"), (shown["LeftGames"], shown["LeftPoints"], shown["CurrentSide"]));
        // The server holds one score per point, four in all.
        Assert.Equal(4, (await Server(phone).RetrieveMatchScores(Stored(phone)["LatestMatchId"])).Count);
    }

    [Fact]
    public async Task UndoTakesBackTheLastPointAlsoOnTheServer()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        phone.Tap("AddPointsPlayer2Command");
        phone.Tap("AddPointsPlayer2Command");
        // Undo removes the second point, leaving 15 on the phone and one score on the server.
        phone.Tap("UndoCommand");
        phone.WaitFor("SPEAK: Peruutus tilanteeseen");
        Assert.Equal("15", phone.Show()["RightPoints"]);
        Assert.Single(await Server(phone).RetrieveMatchScores(Stored(phone)["LatestMatchId"]));
    }

    [Fact]
    public async Task EndingAMatchAsksFirstThenEndsOrDeletesIt()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        string empty = Stored(phone)["LatestMatchId"];
        // Declining the question leaves the game running.
        Assert.Contains("ALERT: Varmistus", phone.Do("answer no", "tap EndGameCommand"));
        Assert.Equal("True", phone.Show()["GameStarted"]);
        phone.Tap("EndGameCommand");
        phone.WaitFor("PAGE: PlayersPage");
        // A match with no points is deleted on the server instead of ended, so retrieving it gives
        // null.
        Assert.Null(await Server(phone).RetrieveMatch(empty, false));

        StartGame(phone);
        string scored = Stored(phone)["LatestMatchId"];
        phone.Tap("AddPointsPlayer1Command");
        phone.Tap("EndGameCommand");
        phone.WaitFor("PAGE: PlayersPage");
        // A match with points is kept and given an end time, and its id is removed from storage.
        Assert.NotNull((await Server(phone).RetrieveMatch(scored, true)).EndTime);
        Assert.False(Stored(phone).ContainsKey("LatestMatchId"));
    }

    [Fact]
    public async Task LosingTheNetworkShowsTheErrorAndRegainingItReloadsTheMatch()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        phone.Tap("AddPointsPlayer1Command");
        phone.Do("offline");
        Assert.Equal("True", phone.Show()["Offline"]);
        phone.Do("online");
        var shown = phone.Show();
        // Coming back online reloads the match with its point kept.
        Assert.Equal(("False", "15"), (shown["Offline"], shown["LeftPoints"]));

        // Deleting the match on the server leaves the phone counting on its own. The point still
        // shows as 30, but no score is stored under that id.
        Assert.True(await Server(phone).DeleteMatch(Stored(phone)["LatestMatchId"]));
        phone.Tap("AddPointsPlayer1Command");
        Assert.Equal("30", phone.ShowUntil("LeftPoints", "30")["LeftPoints"]);
        Assert.Empty(await Server(phone).RetrieveMatchScores(Stored(phone)["LatestMatchId"]));
    }

    [Fact]
    public void TurningThePhoneShowsTheBigScoresWithZoomKept()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        phone.Tap("AddPointsPlayer2Command");
        // Turning the phone opens the landscape page with the same names and points.
        Assert.Contains("PAGE: LandscapeMatchPage", phone.Do("turn"));
        var shown = phone.Show();
        // 32 is the name zoom a phone starts with.
        Assert.Equal(("Anna", "15", "32"), (shown["LeftName"], shown["RightPoints"], shown["NameZoom"]));
        // The changed zoom is stored when the phone is turned back.
        phone.Do("set NameZoom 48", "turn");
        Assert.Equal("48", Stored(phone)["NameZoom"]);
        phone.Do("tap ReturnCommand");
        phone.WaitFor("PAGE: MainPage");
        Assert.Equal("15", phone.Show()["RightPoints"]);
    }

    [Fact]
    public async Task SettingsAreTheDefaultsOfNewGamesAndOfThisDevice()
    {
        using var phone = new PhoneProcess();
        phone.Do("open GameSettingsPage");
        phone.Do("set Sets false", "set WinDirectlyOn50 true", "set SideChangeRule 3 pelin välein", "set MatchType Padel",
            "set SpeechInUse false", "set PlayerOnLeft Syöttäjä(t) ruudulla vasemmalla", "set KeepScreenOn false");
        var stored = Stored(phone);
        // The settings are stored under other keys: the golden point flag, "3" for a side change
        // every third game, and the match type as TennisOrPadel.
        Assert.Equal(("False", "True", "3", "Padel", "False", "<Server>"), (stored["Sets"], stored["GoldenPoint"],
            stored["SideChange"], stored["TennisOrPadel"], stored["SpeechInUse"], stored["PlayerOnLeft"]));
        phone.Do("open PlayersPage");
        StartGame(phone);
        var match = await Server(phone).RetrieveMatch(Stored(phone)["LatestMatchId"], true);
        // The next match takes its type, sets and golden point rule from these settings.
        Assert.Equal(("Padel", false, true), (match.MatchType, match.Sets, match.WinDirectlyOn50));
        string said = phone.Tap("AddPointsPlayer2Command");
        // With speech off nothing is spoken, and with keep-screen-on off no line asks to keep the
        // screen on.
        Assert.DoesNotContain("SPEAK", said);
        Assert.DoesNotContain("SCREEN: keep on True", said);
    }

    [Fact]
    public async Task HistoryListsNewestFirstAndDeletesOnlyWithWritePermission()
    {
        using var phone = new PhoneProcess();
        StartGame(phone, "Anna", "Bo");
        phone.Tap("AddPointsPlayer1Command");
        StartGame(phone, "Cid", "Dan");
        phone.Do("open HistoryEditPage");
        var shown = phone.ShowUntil("DeleteSelectedVisible", "True");
        // The newest match is listed first, so index 0 is the second game.
        Assert.Contains("Players=Cid vastaan Dan, Expanded=False, Sets=Kyllä, Tiebreak=Kyllä, WinDirectlyOn50=Ei", shown["Matches[0]"]);
        Assert.Equal("True", shown["DeleteSelectedVisible"]);
        // Expanding a match selects it. Both are selected, and the queued "no" declines the
        // delete, so both remain.
        phone.Do("set Matches[0].Expanded true", "set Matches[1].Expanded true", "answer no", "tap DeleteSelectedCommand");
        Assert.True(phone.Show().ContainsKey("Matches[1]"));
        phone.Do("tap DeleteSelectedCommand");
        // A null value waits until the list is empty.
        Assert.False(phone.ShowUntil("Matches[0]", null).ContainsKey("Matches[0]"));
        Assert.Empty(await Server(phone).RetrieveMatches());

        string otherPlayer = Ids.GetPlayerId();
        var other = new StorageFunctions(LocalStorage.API_URL, otherPlayer, Ids.GetAppId(), NullLoggerFactory.Instance);
        await other.CreateMatch(Ids.GetMatchId(), "Tennis", new() { { Players.Player1, new Team("Eve") }, { Players.Player2, new Team("Fay") } }, false, true, true, null);
        // Only the player id in storage is replaced; the phone keeps its own app id, not the one
        // the other match was created with.
        File.WriteAllText(phone.StorageFile, JsonSerializer.Serialize(new Dictionary<string, string>(Stored(phone)) { ["PartitionKey"] = otherPlayer }));
        phone.Dispose();
        using var stranger = new PhoneProcess(phone.StorageFile);
        stranger.Do("open HistoryEditPage");
        // For that player id the delete option is hidden, and forcing a delete gives an error
        // alert. The match stays on the server.
        Assert.Equal("False", stranger.ShowUntil("Matches[0]", "Eve vastaan Fay")["DeleteSelectedVisible"]);
        Assert.Contains("ALERT: Virhe: Virhe poistossa", stranger.Do("set Matches[0].Expanded true", "tap DeleteSelectedCommand"));
        Assert.Single(await other.RetrieveMatches());
    }

    [Fact]
    public async Task MatchesOfAnotherPlayerIdAreCopiedAndItsStatisticsOpened()
    {
        using var phone = new PhoneProcess();
        StartGame(phone);
        string otherPlayer = Ids.GetPlayerId(), otherMatch = Ids.GetMatchId();
        var other = new StorageFunctions(LocalStorage.API_URL, otherPlayer, Ids.GetAppId(), NullLoggerFactory.Instance);
        await other.CreateMatch(otherMatch, "Padel", new() { { Players.Player1, new Team("Eve") }, { Players.Player2, new Team("Fay") } }, false, true, true, null);
        phone.Do("open CopyMatches");
        Assert.Contains("Anna vastaan Bo", phone.ShowUntil("Matches[0]", "Anna vastaan Bo")["Matches[0]"]);
        // "P123" is not a valid player id, so the browser command is refused.
        Assert.Contains("OpenInBrowserCommand (disabled)", phone.Do("set PlayerId P123", "show"));
        phone.Do("set PlayerId " + otherPlayer);
        // A valid id lists that player's matches in place of this phone's own.
        Assert.Contains("Eve vastaan Fay", phone.ShowUntil("Matches[0]", "Eve vastaan Fay")["Matches[0]"]);
        phone.Do("set Matches[0].Expanded true", "tap CopySelectedCommand");
        phone.WaitFor("ALERT: Kopiointi: Kopiointi onnistui, 1 ottelua kopioitu");
        // The copy lands under this phone's player id with its type and players intact.
        Assert.Single(await Server(phone).RetrieveMatches(), m => m.MatchType == "Padel" && m.Player1_1 == "Eve");
        // The web page for a player id is the web address followed by the id.
        Assert.Contains($"BROWSER: {LocalStorage.WEB_URL}{otherPlayer}", phone.Do("tap OpenInBrowserCommand"));
    }

    [Fact]
    public void ThePlayerIdIsShownOpenedAndShared()
    {
        using var phone = new PhoneProcess();
        var ids = Stored(phone);
        phone.Do("open PartitionKeyPage");
        Assert.Equal(ids["PartitionKey"], phone.Show()["PlayerId"]);
        Assert.Contains($"BROWSER: {LocalStorage.WEB_URL}{ids["PartitionKey"]}", phone.Do("tap OpenInBrowserCommand"));
        string shared = phone.Do("tap ShareAppIdsCommand");
        // The shared text carries both the player id and the app id.
        Assert.Contains($"SHARE: Pelaajatunnukset: Pelaajatunnus: {ids["PartitionKey"]}", shared);
        Assert.Contains($"Ohjelmatunnus: {ids["AppId"]}", shared);
    }
}
