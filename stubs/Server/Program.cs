// Stand-in for the app's server: the storage API under /storage/ and the SignalR hubs
// /TPConnectHub and /TPMatchHub, all in memory. Listens on http://localhost:5080 unless --urls says
// otherwise.
using Microsoft.AspNetCore.SignalR;
using TennisPadelApi.Structures.Request;
using static TennisPadel_ClientServerShared.Constants.API;

namespace TennisPadel.Server;

public static class StandInServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Without a urls setting this listens on port 5080, not on ASP.NET Core's default of port
        // 5000.
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://localhost:5080");
        }
        builder.Services.AddSignalR();
        // SignalR's default user id is the NameIdentifier claim of a signed-in user; this replaces
        // it with the X-NameSignalR header, so Clients.User works without sign-in.
        builder.Services.AddSingleton<IUserIdProvider, HeaderUserIdProvider>();
        var store = new Store();
        var app = builder.Build();
        app.MapHub<ConnectHub>("/TPConnectHub");
        app.MapHub<MatchHub>("/TPMatchHub");

        var api = app.MapGroup("/" + STORAGE_API);
        static string Player(HttpRequest r) => r.Headers[TP_PARTITION_KEY_HEADER].ToString();
        static string App(HttpRequest r) => r.Headers[TP_APP_ID_HEADER].ToString();
        static IResult Forbidden() => Results.Text("The calling app has no write permission to this player id", statusCode: 403);

        api.MapPost("CreateMatch", (HttpRequest r, CreateMatch m) => store.CreateMatch(Player(r), App(r), m));
        // No such match answers 200 with an empty body, which the client reads as EmptyContent.
        api.MapGet("RetrieveMatch", (HttpRequest r, string matchId) =>
            store.RetrieveMatch(Player(r), matchId) is { } m ? Results.Ok(m) : Results.Ok());
        api.MapPost("RetrieveMatches", (HttpRequest r, SkipTakeRequest p) => store.RetrieveMatches(Player(r), p));
        api.MapPost("UpdateMatchSettings", (HttpRequest r, UpdateMatch u) => store.UpdateMatchSettings(Player(r), u));
        api.MapGet("EndMatch", (HttpRequest r, string matchId) => store.EndMatch(Player(r), matchId));
        api.MapGet("DeleteMatch", (HttpRequest r, string matchId) =>
            store.HasWritePermissions(Player(r), App(r)) ? Results.Ok(store.DeleteMatch(Player(r), matchId)) : Forbidden());
        api.MapPost("WriteScore", (HttpRequest r, WriteScore w) => store.WriteScore(Player(r), w));
        api.MapGet("UndoScore", (HttpRequest r, string pointId) => store.UndoScore(Player(r), pointId));
        api.MapGet("RetrieveMatchScores", (HttpRequest r, string matchId) => store.RetrieveMatchScores(Player(r), matchId));
        api.MapPost("RetrieveAllScores", (HttpRequest r, SkipTakeRequest p) => store.RetrieveAllScores(Player(r), p));
        api.MapPost("CopyMatchWithScores", (HttpRequest r, CopyScores c) =>
            store.HasWritePermissions(Player(r), App(r)) ? Results.Ok(store.CopyMatchWithScores(Player(r), c)) : Forbidden());
        api.MapGet("HasWritePermissions", (HttpRequest r, string appId) => store.HasWritePermissions(Player(r), appId));
        api.MapGet("AddWritePermissions", (HttpRequest r, string appId) => store.AddWritePermissions(Player(r), App(r), appId));
        api.MapPost("UpsertPair", (HttpRequest r, UpsertPair u) => store.UpsertPair(Player(r), App(r), u));
        api.MapPost("DeletePair", (HttpRequest r, DeletePair d) => store.DeletePair(App(r), d));
        api.MapGet("RetrievePairs", (HttpRequest r) => store.RetrievePairs(App(r)));
        return app;
    }
}
