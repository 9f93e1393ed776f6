/*
 * Runs the app's storage client, Rules and the SignalR clients against the server that
 * ServerFixture starts in process. xUnit creates that fixture once and shares it across all tests
 * of the class. Each test draws fresh player, app and match ids from RandomStringGenerator, so it
 * works on its own matches and pairs on the shared server. Storage wraps StorageFunctions for one
 * player and app. NewGame starts a Padel match of a two-player team against a one-player team.
 * Results are read back through the same client, including the ApiClientException it throws.
 */
using Microsoft.Extensions.Logging.Abstractions;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;
using TennisPadelBL;
using TennisPadelBL.SignalR;
using TennisPadelBL.Storage;
using Xunit;
using static TennisPadel.Tests.ServerFixture;
using static TennisPadel_ClientServerShared.Players;

namespace TennisPadel.Tests;

/// <summary>The app's own client code against the server stand-in.</summary>
public class ServerTests : IClassFixture<ServerFixture>
{
    private static readonly RandomStringGenerator Ids = RandomStringGenerator.Instance;
    private readonly string url;

    /// <summary>
    /// The fixture's Url ends with a slash, so hub and endpoint names are appended directly.
    /// </summary>
    public ServerTests(ServerFixture server) => url = server.Url;

    private StorageFunctions Storage(string playerId, string appId) => new(url, playerId, appId, NullLoggerFactory.Instance);

    private Task<Rules> NewGame(IStorageFunctions storage, string matchId) => Rules.InitializeNewGame(matchId, true, false, true, "", "Padel",
        new Dictionary<Players, Team> { { Player1, new Team("Anna", "Bea") }, { Player2, new Team("Cid") } },
        NullLoggerFactory.Instance, storage);

    [Fact]
    public async Task AMatchIsCreatedScoredUndoneEndedAndReadBack()
    {
        var storage = Storage(Ids.GetPlayerId(), Ids.GetAppId());
        string matchId = Ids.GetMatchId();
        var rules = await NewGame(storage, matchId);
        // Anna's team scores, then Cid twice. Undo removes the last point, leaving two stored
        // scores at 15-15.
        await rules.AddPoint(Player1, false, null);
        await rules.AddPoint(Player2, false, null);
        await rules.AddPoint(Player2, false, null);
        await rules.Undo(false, null);

        var scores = await storage.RetrieveMatchScores(matchId);
        // Point holds the scoring team's first name, and Point2 holds the teammate for the
        // two-player team.
        Assert.Equal(new[] { "Anna", "Cid" }, scores.Select(s => s.Point));
        Assert.Equal("Bea", scores[0].Point2);
        Assert.Equal("15 0 0 - 15 0 0", scores[1].PointsGamesSetsP1P2AfterPoint);
        var resumed = await Rules.InitWithMatchId(matchId, storage, NullLoggerFactory.Instance);
        Assert.Equal("15 - 15", resumed.PointsString);
        // With a fresh player id, RetrieveAllScores sees exactly the two remaining scores, so the
        // undone point is gone on the server too.
        Assert.Equal(2, (await storage.RetrieveAllScores()).Count);

        // EndGame, with a SignalRHelper over no client, ends a match that has points. The stored
        // match then has an EndTime and keeps its type and names, and InitWithMatchId refuses to
        // resume it.
        Assert.True(await rules.EndGame(new SignalRHelper(null)));
        var match = await storage.RetrieveMatch(matchId, true);
        Assert.NotNull(match.EndTime);
        // Cid's team has one player, so Player2_2 stays null.
        Assert.Equal(("Padel", "Anna", "Bea", "Cid", (string)null), (match.MatchType, match.Player1_1, match.Player1_2, match.Player2_1, match.Player2_2));
        Assert.Null(await Rules.InitWithMatchId(matchId, storage, NullLoggerFactory.Instance));
        Assert.Single(await storage.RetrieveMatches());
    }

    [Fact]
    public async Task AMatchWithNoPointsIsDeletedAndThenNotFound()
    {
        var storage = Storage(Ids.GetPlayerId(), Ids.GetAppId());
        string matchId = Ids.GetMatchId();
        var rules = await NewGame(storage, matchId);
        // Ending a match with no points deletes it. RetrieveMatch returns null when empty content
        // is allowed and throws ApiClientException with EmptyContent set when it is not.
        Assert.True(await rules.EndGame(new SignalRHelper(null)));
        Assert.Null(await storage.RetrieveMatch(matchId, false));
        var error = await Assert.ThrowsAsync<ApiClientException>(() => storage.RetrieveMatch(matchId, true));
        Assert.True(error.EmptyContent);
        // Endpoint is the storage route under the server URL.
        Assert.Equal(url + "storage/", error.Endpoint);
        Assert.Empty(await storage.RetrieveMatches());
        // Adding a point to the deleted match fails.
        await Assert.ThrowsAnyAsync<Exception>(() => rules.AddPoint(Player1, false, null));
    }

    [Fact]
    public async Task SettingsChangesAreStoredAndRefusedForAnUnknownMatch()
    {
        var storage = Storage(Ids.GetPlayerId(), Ids.GetAppId());
        string matchId = Ids.GetMatchId();
        await NewGame(storage, matchId);
        // The settings are passed in the order winDirectlyOn50, sets, tieBreak, sideChangeRule,
        // and they come back on a Rules rebuilt from storage. For an unknown match id the call
        // returns false, not an exception.
        Assert.True(await storage.UpdateMatchSettings(matchId, true, false, false, Constants.NO_SIDECHANGE));
        var rules = await Rules.InitWithMatchId(matchId, storage, NullLoggerFactory.Instance);
        Assert.Equal((true, false, false, Constants.NO_SIDECHANGE), (rules.WinDirectlyOn50, rules.Sets, rules.TieBreakInUse, rules.SideChangeRule));
        Assert.False(await storage.UpdateMatchSettings(Ids.GetMatchId(), true, false, false, ""));
    }

    [Fact]
    public async Task APointOnOneDeviceReachesTheOtherAndIsNotEchoed()
    {
        var storage = Storage(Ids.GetPlayerId(), Ids.GetAppId());
        string matchId = Ids.GetMatchId();
        var rules = await NewGame(storage, matchId);
        var other = await Rules.InitWithMatchId(matchId, storage, NullLoggerFactory.Instance);
        // The first ping, made while this is the only client of the match, expects no answer
        // within one second.
        using var client = await MatchClient.Start(url + "TPMatchHub", matchId, NullLoggerFactory.Instance);
        Assert.False(await client.PingIsAlive(false, TimeSpan.FromSeconds(1)));
        using var otherClient = await MatchClient.Start(url + "TPMatchHub", matchId, NullLoggerFactory.Instance);
        other.RegisterToSignalRGameEvents(otherClient);
        int echoes = 0;
        // Counts add-point messages that reach the sending client. It must stay zero, so a point
        // goes only to the other connections.
        client.OnAddPoint = _ => { echoes++; return Task.CompletedTask; };
        Assert.True(await client.PingIsAlive(false, TimeSpan.FromSeconds(3)));

        await rules.AddPoint(Player2, false, client);
        // Eventually polls because SignalR delivery is asynchronous. The undo reaches the other
        // game the same way and takes it back to 0.
        Assert.True(Eventually(() => other.PlayerScores[Player2].Points == 15));
        await rules.Undo(false, client);
        Assert.True(Eventually(() => other.PlayerScores[Player2].Points == 0));
        Assert.Equal(0, echoes);
        client.Close();
        otherClient.Close();
    }

    [Fact]
    public async Task ConnectClientsSendCodesMatchInfoAndStartedNotices()
    {
        string appId1 = Ids.GetAppId(), appId2 = Ids.GetAppId();
        using var first = await ConnectClient.Start(url + "TPConnectHub", appId1);
        using var second = await ConnectClient.Start(url + "TPConnectHub", appId2);
        var received = new List<string>();
        first.OnCodeReceived = (code, sender) => { received.Add("first got " + code); return Task.CompletedTask; };
        // The comparison with appId1 is recorded as True or False, so the sender is checked
        // without putting a random id into the expected string.
        second.OnCodeReceived = (code, sender) => { received.Add($"second got {code} from {sender == appId1}"); return Task.CompletedTask; };
        first.OnMatchInfoReceived = (matchId, playerId) => { received.Add($"first got {matchId} {playerId}"); return Task.CompletedTask; };
        first.OnNotifyStartedReceived = sender => { received.Add($"first started by {sender == appId2}"); return Task.CompletedTask; };

        await first.SendCode("Ab3x");
        // A code sent by first reaches second with first's app id as sender and is not delivered
        // back to first.
        Assert.True(Eventually(() => received.Contains("second got Ab3x from True")));
        // Match info and the started notice are addressed to appId1 and reach first, with second's
        // app id as the sender of the notice.
        await second.SendMatchInfo(appId1, "M1", "P1");
        await second.NotifyStarted(appId1);
        Assert.True(Eventually(() => received.Contains("first got M1 P1") && received.Contains("first started by True")));
        Assert.DoesNotContain("first got Ab3x", received);
        first.Close();
        second.Close();
    }

    [Fact]
    public async Task WritePermissionsBelongToTheFirstAppAndThoseItAdds()
    {
        string playerId = Ids.GetPlayerId(), owner = Ids.GetAppId(), friend = Ids.GetAppId(), stranger = Ids.GetAppId();
        var ownerStorage = Storage(playerId, owner);
        string matchId = Ids.GetMatchId();
        // No app has write permission before the match is created and scored. Afterwards the owner
        // app has it and another app does not.
        Assert.False(await ownerStorage.HasWritePermissions(owner));
        var rules = await NewGame(ownerStorage, matchId);
        await rules.AddPoint(Player1, false, null);
        Assert.True(await ownerStorage.HasWritePermissions(owner));
        Assert.False(await ownerStorage.HasWritePermissions(friend));

        var strangerStorage = Storage(playerId, stranger);
        // An app without permission can neither grant itself permission nor delete the match,
        // while the owner can grant permission to friend.
        Assert.False(await strangerStorage.AddWritePermissions(stranger));
        await Assert.ThrowsAsync<ApiClientException>(() => strangerStorage.DeleteMatch(matchId));
        Assert.True(await ownerStorage.AddWritePermissions(friend));
        Assert.True(await Storage(playerId, friend).HasWritePermissions(friend));

        var copier = Storage(Ids.GetPlayerId(), Ids.GetAppId());
        await NewGame(copier, Ids.GetMatchId());
        string copyId = Ids.GetMatchId();
        // The copier names the source player id. The copy holds the single score, belongs to the
        // copier's own player id, and a copy attempt by an app without permission throws.
        Assert.True(await copier.CopyMatchWithScores(matchId, copyId, playerId));
        Assert.Single(await copier.RetrieveMatchScores(copyId));
        Assert.Equal(copier.PlayerId, (await copier.RetrieveMatch(copyId, true)).PlayerId);
        await Assert.ThrowsAsync<ApiClientException>(() => Storage(copier.PlayerId, stranger).CopyMatchWithScores(matchId, Ids.GetMatchId(), playerId));

        // Friend, granted by the owner, can delete the match, and its scores are then gone.
        Assert.True(await Storage(playerId, friend).DeleteMatch(matchId));
        Assert.Empty(await ownerStorage.RetrieveMatchScores(matchId));
    }

    [Fact]
    public async Task APairIsSeenFromBothAppsUntilDeleted()
    {
        string playerId = Ids.GetPlayerId(), appId1 = Ids.GetAppId(), appId2 = Ids.GetAppId();
        var first = Storage(playerId, appId1);
        var second = Storage(Ids.GetPlayerId(), appId2);
        // A second upsert for the same player and app replaces the name, so only "Ranne" remains.
        // Each side sees the pair under the other side's app id.
        Assert.True(await first.UpsertPair(playerId, "Kello", appId2));
        Assert.True(await first.UpsertPair(playerId, "Ranne", appId2));
        var seenBySecond = Assert.Single(await second.RetrievePairs());
        Assert.Equal((playerId, "Ranne", appId1), (seenBySecond.PlayerId, seenBySecond.PairName, seenBySecond.AppId));
        Assert.Equal(appId2, Assert.Single(await first.RetrievePairs()).AppId);
        // Pairing an app with itself is refused.
        Assert.False(await first.UpsertPair(playerId, "Itse", appId1));

        Assert.True(await second.DeletePair(playerId, appId1));
        Assert.Empty(await first.RetrievePairs());
        // Deleting from either side removes the pair for both, and deleting it again returns
        // false.
        Assert.False(await second.DeletePair(playerId, appId1));
    }
}
