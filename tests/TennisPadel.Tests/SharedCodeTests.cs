/*
 * Checks shared code that needs no network: score parsing in Converters, the id, code and checksum
 * rules of RandomStringGenerator, and LocalStorage settings. NewStorage backs a LocalStorage with
 * a plain dictionary through its get, set and remove delegates. Tests can then inspect or change
 * the raw stored strings and see how LocalStorage reads them.
 */
using TennisPadel_ClientServerShared;
using TennisPadelBL;
using Xunit;
using static TennisPadel_ClientServerShared.RandomStringGenerator;
using static TennisPadelBL.ILocalStorage;

namespace TennisPadel.Tests;

public class SharedCodeTests
{
    private static RandomStringGenerator Ids => RandomStringGenerator.Instance;

    [Fact]
    public void GetScoresReadsSevenTokensAndRefusesOtherStrings()
    {
        // The string is seven single-space tokens: Player1's points, games and sets, a dash, then
        // Player2's. A double space or an empty string is refused, and a non-number throws
        // FormatException.
        var scores = Converters.GetScores("30 2 1 - 15 3 0");
        Assert.Equal((30, 2, 1), (scores[Players.Player1].Points, scores[Players.Player1].Games, scores[Players.Player1].Sets));
        Assert.Equal((15, 3, 0), (scores[Players.Player2].Points, scores[Players.Player2].Games, scores[Players.Player2].Sets));
        Assert.ThrowsAny<Exception>(() => Converters.GetScores(""));
        Assert.ThrowsAny<Exception>(() => Converters.GetScores("30 2 1  - 15 3 0"));
        Assert.Throws<FormatException>(() => Converters.GetScores("30 2 x - 15 3 0"));
    }

    [Fact]
    public void GeneratedIdsAreValidOnlyForTheirOwnKind()
    {
        string matchId = Ids.GetMatchId(), playerId = Ids.GetPlayerId(), appId = Ids.GetAppId(), pointId = Ids.GetPointId();
        Assert.True(Ids.IsValidMatchId(matchId));
        Assert.True(Ids.IsValidPlayerId(playerId));
        Assert.True(Ids.IsValidAppId(appId));
        Assert.True(Ids.IsValidPointId(pointId));
        Assert.True(Ids.IsValidPermissionId(Ids.GetPermissionId()));
        // Match ids are 22 characters long and point ids 21.
        Assert.Equal((22, 21), (matchId.Length, pointId.Length));
        // Each validator rejects an id of another kind, null, and an otherwise valid id with one
        // extra character.
        Assert.False(Ids.IsValidPlayerId(matchId));
        Assert.False(Ids.IsValidAppId(playerId));
        Assert.False(Ids.IsValidPlayerId(null));
        Assert.False(Ids.IsValidPlayerId(playerId + "A"));
    }

    [Fact]
    public void AChangedCharacterBreaksTheChecksum()
    {
        string playerId = Ids.GetPlayerId();
        // The replacement always differs from the character at index 5, so the checksum has to
        // catch a real change. A hyphen in that place is refused too.
        char changed = playerId[5] == 'a' ? 'b' : 'a';
        Assert.False(Ids.IsValidPlayerId(playerId[..5] + changed + playerId[6..]));
        Assert.False(Ids.IsValidPlayerId(playerId[..5] + "-" + playerId[6..]));
    }

    [Fact]
    public void PlayerIdIsFoundInSharedText()
    {
        // A fixed id: for a random one, the window that starts at the stray "P" passes the checksum once in 62.
        string playerId = "PKx7Rm2Tq9Wd4Hn8Zc3Vb1";
        // The id is found inside longer text even with an extra "P" before it, while a too-short
        // candidate or null gives null.
        Assert.Equal(playerId, Ids.ParsePlayerIdFromString($"Pelaajatunnus: P{playerId}\nOhjelmatunnus: {Ids.GetAppId()}"));
        Assert.Null(Ids.ParsePlayerIdFromString("Pelaajatunnus: P123"));
        Assert.Null(Ids.ParsePlayerIdFromString(null));
    }

    [Fact]
    public void CodesUseTheChosenCharacters()
    {
        // Codes are four characters for All, five for letters only and seven for numbers only. The
        // upper-case set has no B, G, I, O or S, and the lower-case set has no g, l or q.
        Assert.Matches("^[ACDEFHJKLMNPQRTUVWXYZ0-9abcdefhijkmnoprstuvwxyz]{4}$", Ids.GetRandomCode(CodeOptions.All));
        Assert.Matches("^[ACDEFHJKLMNPQRTUVWXYZ]{5}$", Ids.GetRandomCode(CodeOptions.UpperCaseLetters));
        Assert.Matches("^[abcdefhijkmnoprstuvwxyz]{5}$", Ids.GetRandomCode(CodeOptions.LowerCaseLetters));
        Assert.Matches("^[0-9]{7}$", Ids.GetRandomCode(CodeOptions.Numbers));
    }

    [Fact]
    public void CompareCodeAcceptsLookAlikesButNotOtherCase()
    {
        Assert.True(Ids.CompareCode("5O1I", "5011"));
        Assert.True(Ids.CompareCode("Bgl", "891"));
        Assert.False(Ids.CompareCode("abcd", "ABCD"));
        Assert.False(Ids.CompareCode("abc", "abcd"));
    }

    private static (LocalStorage, Dictionary<string, string>) NewStorage()
    {
        var values = new Dictionary<string, string>();
        // The three delegates read, write and remove one key in the dictionary, which is returned
        // alongside so tests can look at it.
        var storage = new LocalStorage(
            key => Task.FromResult(values.GetValueOrDefault(key)),
            (key, value) => { values[key] = value; return Task.CompletedTask; },
            key => { values.Remove(key); return Task.CompletedTask; });
        return (storage, values);
    }

    [Fact]
    public async Task LocalStorageGivesDefaultsUntilAValueIsStored()
    {
        var (storage, values) = NewStorage();
        Assert.True(await storage.GetBoolean(BooleanSetting.Sets));
        Assert.False(await storage.GetBoolean(BooleanSetting.GoldenPoint));
        // Without a stored value, each getter returns its setting's default.
        Assert.Equal("<Player1>", await storage.GetString(StringSetting.PlayerOnLeft));
        Assert.Equal("Tennis", await storage.GetString(StringSetting.TennisOrPadel));
        Assert.Equal(32, await storage.GetDouble(DoubleSetting.NameZoom));
        Assert.Equal(64, await storage.GetDouble(DoubleSetting.PointZoom));
        // A stored string that is not a boolean falls back to the default true.
        values[nameof(BooleanSetting.Sets)] = "not a bool";
        Assert.True(await storage.GetBoolean(BooleanSetting.Sets));
    }

    [Fact]
    public async Task LocalStorageKeepsWhatIsStoredAndForgetsEmptyValues()
    {
        var (storage, values) = NewStorage();
        await storage.SetBoolean(BooleanSetting.Sets, false);
        await storage.SetDouble(DoubleSetting.NameZoom, 48.5);
        await storage.SetString(StringSetting.SideChange, "3");
        await storage.SetObject(ObjectSetting.Players, new List<string> { "Anna", "Bo" });
        Assert.False(await storage.GetBoolean(BooleanSetting.Sets));
        Assert.Equal(48.5, await storage.GetDouble(DoubleSetting.NameZoom));
        Assert.Equal("3", await storage.GetString(StringSetting.SideChange));
        Assert.Equal(new[] { "Anna", "Bo" }, await storage.GetObject(ObjectSetting.Players, new List<string>()));

        // An empty string or a null object removes the key instead of storing it, so GetObject
        // returns the default that the caller passes.
        await storage.SetString(StringSetting.SideChange, "");
        await storage.SetObject<List<string>>(ObjectSetting.Players, null);
        Assert.False(values.ContainsKey(nameof(StringSetting.SideChange)));
        Assert.Empty(await storage.GetObject(ObjectSetting.Players, new List<string>()));
    }
}
