/*
 * Runs jobs that span two devices, using two PhoneProcess instances driven by text commands and
 * the AppJobTests helpers StartGame, Stored and Server. Do sends commands such as open, set, tap,
 * show and wait and returns the printed output. Show and ShowUntil give shown values as a
 * dictionary, and WaitFor waits for a line such as a PAGE or SPEAK event. Invite and Pair both
 * rely on the master showing a code that SendCode types into the joiner. The Collection attribute
 * keeps these tests from running in parallel with the rest of the App collection.
 */
using Xunit;
using static TennisPadel.Tests.AppJobTests;

namespace TennisPadel.Tests;

/// <summary>The jobs across devices, done between two phone stand-ins and one server stand-in.</summary>
[Collection("App")]
public class TwoPhoneJobTests
{
    private static void SendCode(PhoneProcess joiner, string code)
    {
        joiner.Do("open JoinGamePage", "wait 1");
        joiner.Do("set InvitationCode " + code, "tap JoinGameCommand");
    }

    private static void Invite(PhoneProcess master, PhoneProcess joiner)
    {
        // This option selects number-only codes, which are seven digits.
        master.Do("open InvitationPage", "set SelectedCodeOption Numeroita");
        // The code the master shows is typed into the joiner, and both devices then reach the main
        // page.
        SendCode(joiner, master.Show()["InvitationCode"]);
        joiner.WaitFor("PAGE: MainPage");
        master.WaitFor("PAGE: MainPage");
    }

    /// <summary>The master starts a game, invites the joiner and scores the first point, seen on both.</summary>
    private static void PlayTogether(PhoneProcess master, PhoneProcess joiner)
    {
        StartGame(master);
        Invite(master, joiner);
        // The joiner hears the first point as "15  0", so it follows the master's game.
        master.Tap("AddPointsPlayer1Command");
        joiner.WaitFor("SPEAK: 15  0");
    }

    private static void Pair(PhoneProcess master, PhoneProcess joiner, string name)
    {
        master.Do("open PairManagementPage", "tap ActivateAddCommand");
        // Adding stays disabled at first. ShowUntil then waits for AddAppIdSet to turn True once
        // the joiner has sent the code.
        Assert.Contains("AddPairCommand (disabled)", master.Do("show"));
        master.Do("set AddPairName " + name);
        SendCode(joiner, master.Show()["InvitationCode"]);
        Assert.Equal("True", master.ShowUntil("AddAppIdSet", "True")["AddAppIdSet"]);
        master.Do("tap AddPairCommand", "wait 1");
    }

    [Fact]
    public void AnInvitedDeviceJoinsByTheShownCodeOnly()
    {
        using var master = new PhoneProcess();
        using var joiner = new PhoneProcess();
        StartGame(master);
        master.Do("open InvitationPage", "set SelectedCodeOption Numeroita");
        string code = master.Show()["InvitationCode"];
        Assert.Matches("^[0-9]{7}$", code);
        joiner.Do("open JoinGamePage", "wait 1");
        // A malformed code keeps the join command disabled. A well-formed but different
        // seven-digit code leaves the joiner off the main page.
        Assert.Contains("disabled", joiner.Do("set InvitationCode abc", "tap JoinGameCommand"));
        joiner.Do("set InvitationCode " + (code == "1234567" ? "7654321" : "1234567"), "tap JoinGameCommand", "wait 2");
        Assert.DoesNotContain("PAGE: MainPage", joiner.Do("show"));
        joiner.Do("set InvitationCode " + code, "tap JoinGameCommand");
        joiner.WaitFor("PAGE: MainPage");
        master.WaitFor("PAGE: MainPage");
        var shown = joiner.Show();
        // The joiner shows the master's player names on the left and right.
        Assert.Equal(("Anna", "Bo"), (shown["LeftName1"], shown["RightName1"]));
    }

    [Fact]
    public void PointsUndosAndTheEndShowOnEveryDevice()
    {
        using var master = new PhoneProcess();
        using var joiner = new PhoneProcess();
        PlayTogether(master, joiner);
        joiner.Tap("AddPointsPlayer2Command");
        master.WaitFor("SPEAK: 15  15");
        // An undo on the joiner reaches the master and leaves 15-0. Ending on the master sends the
        // joiner back to the players page.
        joiner.Tap("UndoCommand");
        master.WaitFor("SPEAK: Peruutus tilanteeseen");
        var shown = master.Show();
        Assert.Equal(("15", "0"), (shown["LeftPoints"], shown["RightPoints"]));
        master.Tap("EndGameCommand");
        joiner.WaitFor("PAGE: PlayersPage");
    }

    [Fact]
    public async Task ARunningGamesRulesChangedOnOneDeviceApplyOnAll()
    {
        using var master = new PhoneProcess();
        using var joiner = new PhoneProcess();
        PlayTogether(master, joiner);
        // Settings changed on the joiner are stored on the server for the running match, and this
        // side-change choice is stored as "NoSideChange".
        joiner.Do("open GameSettingsPage", "set SideChangeRule Ei puolenvaihtoja", "tap ChangeSettingsCommand");
        joiner.WaitFor("PAGE: MainPage");
        joiner.Do("open GameSettingsPage", "set WinDirectlyOn50 true", "tap ChangeSettingsCommand");
        joiner.WaitFor("PAGE: MainPage");
        var match = await AppJobTests.Server(master).RetrieveMatch(Stored(master)["LatestMatchId"], true);
        Assert.Equal((true, "NoSideChange"), (match.WinDirectlyOn50, match.SideChangeRule));
        // With the point from PlayTogether this makes 40-30, and Player2's next point brings
        // 40-all, announced as golden point. The point after that wins the game for Bo.
        foreach (var side in new[] { 1, 1, 2, 2 }) { master.Tap($"AddPointsPlayer{side}Command"); }
        master.Tap("AddPointsPlayer2Command");
        master.WaitFor("SPEAK: Golden  point");
        master.Tap("AddPointsPlayer2Command");
        master.WaitFor("SPEAK: Peli Bo");
        // Side changes were turned off, so CurrentSide still shows the starting-sides text after
        // the first game.
        Assert.Equal("Alkuperäiset puolet", master.Show()["CurrentSide"]);
    }

    [Fact]
    public void PairsAreAddedByCodeRenamedAndDeleted()
    {
        using var master = new PhoneProcess();
        using var joiner = new PhoneProcess();
        Pair(master, joiner, "Kello");
        // Each PairedPlayers entry is shown as text containing Name, PlayerId and AppId.
        Assert.Contains("Name=Kello", master.Show()["PairedPlayers[0]"]);
        master.Do("set PairedPlayers[0].Selected true", "tap ActivateRenameForSelectedCommand", "set RenamePairName Ranne", "tap RenamePairCommand");
        Assert.Contains("Name=Ranne", master.ShowUntil("PairedPlayers[0]", "Name=Ranne")["PairedPlayers[0]"]);
        joiner.Do("open PairManagementPage");
        // The joiner sees the renamed pair with the master's stored player id and app id.
        Assert.Contains($"Name=Ranne, PlayerId={Stored(master)["PartitionKey"]}, AppId={Stored(master)["AppId"]}", joiner.ShowUntil("PairedPlayers[0]", "Name=Ranne")["PairedPlayers[0]"]);
        // Tapping the install command prints a BROWSER line with the page it opens.
        Assert.Contains("BROWSER: https://play.google.com/store/apps/details?id=com.ixlavia.tennispadel", joiner.Do("tap InstallWearOsCommand"));
        joiner.Do("set PairedPlayers[0].Selected true", "tap DeleteSelectedCommand");
        // ShowUntil with null waits for the entry to vanish. The master sees the deletion only
        // after a refresh.
        Assert.False(joiner.ShowUntil("PairedPlayers[0]", null).ContainsKey("PairedPlayers[0]"));
        master.Do("tap RefreshCommand");
        Assert.False(master.ShowUntil("PairedPlayers[0]", null).ContainsKey("PairedPlayers[0]"));
    }

    [Fact]
    public void APairedDeviceJoinsANewGameByItself()
    {
        using var master = new PhoneProcess();
        // No using here, because the joiner is disposed by hand mid-test and then restarted from
        // its StorageFile.
        var joiner = new PhoneProcess();
        Pair(master, joiner, "Kello");
        StartGame(master);
        joiner.WaitFor("PAGE: MainPage");
        master.Tap("EndGameCommand");
        joiner.WaitFor("PAGE: PlayersPage");
        joiner.Dispose();

        master.Do("open PlayersPage", "tap AddPlayer1Command Anna", "tap AddPlayer2Command Bo", "tap StartNewGameCommand");
        // Starting a game while the paired device is not running sets WaitingForPairs until it is
        // cancelled.
        Assert.Equal("True", master.ShowUntil("WaitingForPairs", "True")["WaitingForPairs"]);
        master.Do("tap CancelWaitingForPairs");
        master.WaitFor("PAGE: MainPage");
        // A new process on the same storage file joins the running game from the join page without
        // any code.
        using var restarted = new PhoneProcess(joiner.StorageFile);
        restarted.Do("open JoinGamePage");
        restarted.WaitFor("PAGE: MainPage");
        master.Tap("AddPointsPlayer2Command");
        restarted.WaitFor("SPEAK: 0  15");
    }

    [Fact]
    public void ThePlayerIdChangesOnlyWithAMatchingAppIdAndNoGameRunning()
    {
        using var master = new PhoneProcess();
        using var joiner = new PhoneProcess();
        StartGame(master);
        master.Tap("AddPointsPlayer1Command");
        Invite(master, joiner);
        string playerId = Stored(master)["PartitionKey"];
        joiner.Do("open ChangePartitionKeyPage", "set NewPartitionKey " + playerId, "set AppId " + Stored(master)["AppId"]);
        // Changing the player id is refused while a game runs. After the game ends, the joiner's
        // own app id brings a warning, a malformed app id disables the command, and the master's
        // app id succeeds.
        Assert.Contains("ALERT: Info: Et voi vaihtaa pelaajatunnusta jos peli on käynnissä.", joiner.Do("tap ChangePartitionKeyCommand"));
        master.Tap("EndGameCommand");
        joiner.WaitFor("PAGE: PlayersPage");

        joiner.Do("open ChangePartitionKeyPage", "set NewPartitionKey " + playerId, "set AppId " + Stored(joiner)["AppId"]);
        Assert.Contains("ALERT: Varoitus", joiner.Do("tap ChangePartitionKeyCommand"));
        Assert.Contains("disabled", joiner.Do("set AppId A123", "tap ChangePartitionKeyCommand"));
        joiner.Do("set AppId " + Stored(master)["AppId"], "tap ChangePartitionKeyCommand");
        joiner.WaitFor("ALERT: Info: Pelaajatunnus on vaihdettu");
        // The joiner now has the master's player id and shows its match history, with deleting
        // enabled.
        Assert.Equal(playerId, Stored(joiner)["PartitionKey"]);
        joiner.Do("open HistoryEditPage");
        var history = joiner.ShowUntil("DeleteSelectedVisible", "True");
        Assert.Contains("Anna vastaan Bo", history["Matches[0]"]);
        Assert.Equal("True", history["DeleteSelectedVisible"]);
    }
}
