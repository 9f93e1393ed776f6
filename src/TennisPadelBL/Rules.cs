/*
 * Keeps the live score of a two-sided tennis or padel match and applies each point to it: points,
 * games, sets, tie-breaks, who serves and which side each team stands on. A point entered locally
 * is first sent through the SignalR client and snapshotted into History. It is then applied by the
 * private AddPoint, AddGame and AddSet helpers, which fill addPointGameSetVars, and finally
 * written to storage, with a local rollback if the write fails. Points arriving over SignalR take
 * the same path but skip the broadcast and the storage write. State is rebuilt at start and on a
 * remote settings change by SetRules followed by InitPoints, which replays stored scores into
 * History.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadelApi.Structures.Response;
using TennisPadelBL.Storage;
using TennisPadelBL.SignalR;
using System.Text.Json;
using System.Diagnostics;

namespace TennisPadelBL
{
    public class Rules
    {
        /// <summary>
        /// Kinds of change reported to OnSignalRChange after a remote message has been applied
        /// locally.
        /// </summary>
        public enum SignalRMessages
        {
            AddPoint, Undo, SettingsChanged
        };

        /// <summary>
        /// Outcome of one added point, returned by the public AddPoint and passed on to
        /// OnSignalRChange.
        /// </summary>
        public class Flags
        {
            public bool GameWon;
            public bool SetWon;
            public bool ServerChanged;
            public bool SideChanged;
        }

        public bool PlayersAreOnStartSides;
        private readonly ILogger<Rules> logger;
        /// <summary>
        /// Set while InitPoints runs, so a second call during a replay returns at once with a
        /// warning instead of rebuilding over it.
        /// </summary>
        private bool enterOnlyOnce = false;
        /// <summary>
        /// Scratch results of the point being added: whether a game or set was won, whether sides
        /// change and who serves next. It is replaced at the start of each public AddPoint.
        /// </summary>
        private AddPointGameSetVars addPointGameSetVars;

        /// <summary>
        /// One snapshot per point, taken before the point is applied; Undo pops the newest one.
        /// </summary>
        public List<ScoreHistory> History { get; private set; }
        public string MatchId { get; private set; }
        public bool Sets { get; set; }
        public bool WinDirectlyOn50 { get; set; }
        public bool TieBreakInUse { get; set; }
        public string SideChangeRule { get; set; }
        public IStorageFunctions StorageFunctions { get; private set; }
        public Players Server { get; set; }
        /// <summary>
        /// The Server side's Team indexed by that side's serving slot, or "" when PlayerNames is
        /// null.
        /// </summary>
        public string ServerName
        {
            get { return PlayerNames?[Server][PlayerServerIds[Server]] ?? ""; }
        }
        /// <summary>
        /// For each side, which team member (0 or 1) serves when that side holds serve; a side with
        /// no second name always stays at 0.
        /// </summary>
        public Dictionary<Players, short> PlayerServerIds { get; set; }
        public Dictionary<Players, PlayerScore> PlayerScores { get; private set; }
        public Dictionary<Players, Team> PlayerNames { get; private set; }
        /// <summary>
        /// Raised after a change received over SignalR has been applied locally.
        /// </summary>
        public Func<SignalRMessages, Players?, Flags, Task>? OnSignalRChange { get; set; }
        /// <summary>
        /// Raised from SignalR_ChangeSettings when the match can no longer be read or already has
        /// an end time.
        /// </summary>
        public Func<Task> GameEndedRemotely { get; set; }

        public bool TieBreak { get; private set; }
        /// <summary>
        /// Side that served the first tie-break point; AddSet hands the next set's serve to the
        /// other side.
        /// </summary>
        public Players TieBreakFirstServer { get; private set; }

        public Rules(IStorageFunctions storageFunctions, string matchId, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<Rules>();
            StorageFunctions = storageFunctions;
            MatchId = matchId;
            History = new List<ScoreHistory>();
            PlayerServerIds = new Dictionary<Players, short>();
            PlayerScores = new Dictionary<Players, PlayerScore>();
            PlayerNames = new Dictionary<Players, Team>();
            addPointGameSetVars = new AddPointGameSetVars("");
            SideChangeRule = "";
        }

        /// <summary>
        /// Builds a fresh rules object and registers the match in storage. It throws
        /// ApiClientException when CreateMatch returns false, so a caller never gets rules for a
        /// match that was not stored.
        /// </summary>
        public static async Task<Rules> InitializeNewGame(string matchId, bool sets,
            bool winDirectlyOn50, bool tieBreakInUse, string sideChangeRule, string matchType,
            Dictionary<Players, Team> players, ILoggerFactory loggerFactory, IStorageFunctions storageFunctions)
        {
            var rules = new Rules(storageFunctions, matchId, loggerFactory);
            rules.SetRules(sets, winDirectlyOn50, tieBreakInUse, sideChangeRule, players);
            if (!await rules.StorageFunctions.CreateMatch(matchId, matchType, rules.PlayerNames, winDirectlyOn50, sets, tieBreakInUse, DateTime.Now))
            {
                throw new ApiClientException("Api returned false");
            }

            return rules;
        }

        /// <summary>
        /// Resumes a stored match. It returns null when the match doesn't exist or already has an
        /// end time; otherwise it applies the stored settings and replays the stored points.
        /// </summary>
        public static async Task<Rules> InitWithMatchId(string matchId, IStorageFunctions storageFunctions, ILoggerFactory loggerFactory)
        {
            var rules = new Rules(storageFunctions, matchId, loggerFactory);
            RetrieveMatch match = await rules.StorageFunctions.RetrieveMatch(matchId, false);
            if (match == null || match.EndTime != null)
            {
                return null;
            }

            rules.SetRules(match.Sets, match.WinDirectlyOn50, match.TieBreak, match.SideChangeRule,
                  Converters.GetNames(match));
            await rules.InitPointsFromStorage(matchId);
            return rules;
        }

        /// <summary>
        /// A match with no points is deleted rather than ended. SignalR listeners are told only
        /// after storage succeeds, so a false return means nothing was broadcast.
        /// </summary>
        public async Task<bool> EndGame(SignalRHelper signalRHelper)
        {
            if (History.Count == 0)
            {
                if (!await StorageFunctions.DeleteMatch(MatchId))
                {
                    return false;
                }
            }
            else if (!await StorageFunctions.EndMatch(MatchId))
            {
                return false;
            }

            await signalRHelper.EndMatch(true);

            return true;
        }

        /// <summary>
        /// These handlers apply remote changes without storing or rebroadcasting them.
        /// </summary>
        public void RegisterToSignalRGameEvents(MatchClient signalRClient)
        {
            Trace.WriteLine("Register User "+signalRClient.UserId);
            signalRClient.OnAddPoint = SignalR_AddPoint;
            signalRClient.OnUndo = SignalR_Undo;
            signalRClient.OnSettingsChanged = SignalR_ChangeSettings;
        }

        /// <summary>
        /// Applied with receivedFromSignalR true, so the point is neither sent back out nor written
        /// again; the resulting flags go to the UI callback.
        /// </summary>
        private async Task SignalR_AddPoint(Players player)
        {
            Flags flags = await AddPoint(player, true, null);
            Trace.WriteLine("SignalR_AddPoint, {player}");
            if (OnSignalRChange != null)
            {
                Trace.WriteLine("SignalR_AddPoint->SignalRChange, {player}");
                await OnSignalRChange(SignalRMessages.AddPoint, player, flags);
            }
        }
        /// <summary>
        /// A remote undo rolls back local state only; it is reported with no player and null flags.
        /// </summary>
        private async Task SignalR_Undo()
        {
            await Undo(true, null);

            if (OnSignalRChange != null)
            {
                await OnSignalRChange(SignalRMessages.Undo, null, null);
            }
        }

        /// <summary>
        /// Settings are re-read from storage rather than taken from the message. SettingsChanged is
        /// raised even when the match turned out to be ended.
        /// </summary>
        private async Task SignalR_ChangeSettings()
        {
            RetrieveMatch match = await StorageFunctions.RetrieveMatch(MatchId, false);

            if (match == null || match.EndTime != null)
            {
                if (GameEndedRemotely != null)
                {
                    await GameEndedRemotely();
                }
            }
            else
            {
                SetRules(match.Sets, match.WinDirectlyOn50, match.TieBreak, match.SideChangeRule,
                      Converters.GetNames(match));
                await InitPointsFromStorage(MatchId);
            }

            if (OnSignalRChange != null)
            {
                await OnSignalRChange(SignalRMessages.SettingsChanged, null, null);
            }
        }

        /// <summary>
        /// Resets all match state to the start, with Player1 serving and fresh scores. In doubles,
        /// Player2's slot starts at 1 so that ChangeServer toggles it to 0 and Player2's first
        /// named member serves that side's first game.
        /// </summary>
        private void SetRules(bool sets, bool winDirectlyOn50, bool tieBreakInUse, string sideChangeRule, Dictionary<Players, Team> players)
        {
            Sets = sets;
            WinDirectlyOn50 = winDirectlyOn50;
            TieBreakInUse = tieBreakInUse;
            SideChangeRule = sideChangeRule;
            History = new List<ScoreHistory>();
            Server = Players.Player1;
            PlayerServerIds = new Dictionary<Players, short>
            {
                { Players.Player1, 0 },
                { Players.Player2, players[Players.Player2].Name2 != null ? (short)1 : (short)0 },
            };
            PlayerScores = new Dictionary<Players, PlayerScore>
            {
                { Players.Player1, new PlayerScore() },
                { Players.Player2, new PlayerScore() }
            };
            PlayerNames = players;
            PlayersAreOnStartSides = true;
        }

        public async Task InitPointsFromStorage(string matchId)
        {
            InitPoints(await StorageFunctions.RetrieveMatchScores(matchId));
        }

        /// <summary>
        /// Finds which side a player name belongs to; an unknown name falls back to Player1.
        /// </summary>
        private Players GetPlayer(string name)
        {
            foreach (var player in PlayerNames)
            {
                if (player.Value.Contains(name))
                {
                    return player.Key;
                }
            }

            return Players.Player1;
        }

        /// <summary>
        /// Derives both sides' serving slots from the name of the current server. The serving
        /// side's slot points at the server, and the other side's slot is the opposite of the
        /// member who serves next for that side, because ChangeServer toggles it when serve passes.
        /// Example: Player1's Name1 serves, giving Player1 0 and Player2 1; when serve passes,
        /// Player2 toggles to 0 and its Name1 serves. A name matching none of the three cases, such
        /// as Player2's Name1, gives 0 and 0.
        /// </summary>
        private Dictionary<Players, short> GetPlayerServerIds(string server)
        {
            short player1 = 0;
            short player2 = 0;
            if (server == PlayerNames[Players.Player1].Name1)
            {
                player2 = 1;
            }
            else if (server == PlayerNames[Players.Player1].Name2)
            {
                player1 = 1;
            }
            else if (server == PlayerNames[Players.Player2].Name2)
            {
                player1 = 1;
                player2 = 1;
            }

            // Singles sides only ever use slot 0.
            if (PlayerNames[Players.Player1].Name2 == null)
            {
                player1 = 0;
            }

            if (PlayerNames[Players.Player2].Name2 == null)
            {
                player2 = 0;
            }

            return new Dictionary<Players, short>
            {
                { Players.Player1, player1 },
                { Players.Player2, player2 }
            };
        }

        /// <summary>
        /// Rebuilds History and the live score by replaying stored scores in order. Each record
        /// becomes a snapshot of the state before its point; then the record's after-point score
        /// and server become the live state for the next record. The final record's after-point
        /// fields set the tie-break flag, the sides and the server.
        /// </summary>
        public void InitPoints(List<Score> scores)
        {
            if (enterOnlyOnce)
            {
                logger.LogWarning("Init points entered twice");
                return;
            }

            enterOnlyOnce = true;

            if (scores.Count > History.Count)
            {
                History.Clear();
            }

            // Stands in for the last record when scores is empty, so the sides end up on their
            // start positions.
            Score lastScore = new Score { PlayersAreOnStartingSideAfterPoint = true };

            foreach (var score in scores)
            {
                lastScore = score;
                PlayerServerIds = GetPlayerServerIds(score.Server);

                // Only the point that starts a tie-break records its first server; later tie-break
                // records reuse the value carried forward from it.
                if (!score.TieBreak && score.TieBreakAfterPoint)
                {
                    TieBreakFirstServer = GetPlayer(score.ServerAfterPoint);
                }

                var history = new ScoreHistory(
                     score.ScoreId,
                    GetPlayer(score.Point),
                    GetPlayer(score.Server),
                    PlayerServerIds,
                    score.PlayersAreOnStartingSide,
                    PlayerScores,
                    score.TieBreak,
                    TieBreakFirstServer);

                History.Add(history);

                // Live score after this point, read from the "P G S - P G S" string that
                // StorePoint writes.
                PlayerScores = Converters.GetScores(score.PointsGamesSetsP1P2AfterPoint);
                PlayerServerIds = GetPlayerServerIds(score.ServerAfterPoint);
            }

            TieBreak = lastScore.TieBreakAfterPoint;
            PlayersAreOnStartSides = lastScore.PlayersAreOnStartingSideAfterPoint;
            Server = GetPlayer(lastScore.ServerAfterPoint);
            enterOnlyOnce = false;
        }

        /// <summary>
        /// Under WinDirectlyOn50, the next point at 40-40 wins the game outright.
        /// </summary>
        private bool IsGoldenPoint
        {
            get
            {
                return WinDirectlyOn50 && PlayerScores[Players.Player1].Points == 40 &&
                    PlayerScores[Players.Player2].Points == 40;
            }
        }

        /// <summary>
        /// At 40-40 under WinDirectlyOn50 it returns the golden-point text. When both sides are
        /// above 30, it names the leading side or returns the level text. Otherwise it shows the
        /// server's points first, e.g. server on 15 and receiver on 30 gives "15 - 30".
        /// </summary>
        public string PointsString
        {
            get
            {
                if (IsGoldenPoint)
                {
                    return "Golden - point";
                }
                else if (PlayerScores[Players.Player1].Points > 30 && PlayerScores[Players.Player2].Points > 30)
                {

                    if (PlayerScores[Players.Player1].Points > PlayerScores[Players.Player2].Points)
                    {
                        return "Etu " + PlayerNames[Players.Player1].GetNameString(" ja ");
                    }
                    else if (PlayerScores[Players.Player1].Points < PlayerScores[Players.Player2].Points)
                    {
                        return "Etu " + PlayerNames[Players.Player2].GetNameString(" ja ");
                    }
                    else
                    {
                        return "Tasan";
                    }
                }
                else
                {
                    return $"{PlayerScores[Server].Points} - {PlayerScores[Server.Other()].Points}";
                }
            }
        }

        /// <summary>
        /// Same cases as PointsString, but for one side's own score; when both sides are above 30,
        /// the trailing side gets an empty string.
        /// </summary>
        public string GetPointsString(Players player)
        {
            if (IsGoldenPoint)
            {
                return "GP";
            }
            else if (PlayerScores[player].Points > 30 && PlayerScores[player.Other()].Points > 30)
            {

                if (PlayerScores[player].Points > PlayerScores[player.Other()].Points)
                {
                    return "Etu";
                }
                else if (PlayerScores[player].Points < PlayerScores[player.Other()].Points)
                {
                    return "";
                }
                else
                {
                    return "Tasan";
                }
            }
            else
            {
                return PlayerScores[player].Points.ToString();
            }
        }

        /// <summary>
        /// Tie-break points count up by one. Sides change after every 6 points in total unless side
        /// changes are off. Serve passes whenever the point total is odd (1, 3, 5...), i.e. after
        /// the first point and then every two. Regular points step through
        /// RuleHelpers.IncrementPoint.
        /// </summary>
        private void AddPoint(Players player)
        {
            if (TieBreak)
            {
                PlayerScores[player].Points += 1;
                if ((PlayerScores[Players.Player1].Points + PlayerScores[Players.Player2].Points) % 6 == 0
                    && SideChangeRule != Constants.NO_SIDECHANGE)
                {
                    addPointGameSetVars.ChangeSides = true;
                }

                if ((PlayerScores[Players.Player1].Points + PlayerScores[Players.Player2].Points) % 2 == 1)
                {
                    addPointGameSetVars.ServerChangesTo = Server.Other();
                }
            }
            else
            {
                PlayerScores[player].Points = RuleHelpers.IncrementPoint(PlayerScores[player].Points);
            }
        }

        /// <summary>
        /// Called after the won game has been counted. A numeric rule changes sides whenever the
        /// game total is a multiple of it, e.g. rule "2" changes after games 2, 4 and 6. Any other
        /// rule except NO_SIDECHANGE changes on odd totals 1, 3, 5.
        /// </summary>
        private bool NeedToChangeSidesOnGameWon()
        {
            var gameSum = PlayerScores[Players.Player1].Games + PlayerScores[Players.Player2].Games;

            if (SideChangeRule != Constants.NO_SIDECHANGE)
            {
                if (int.TryParse(SideChangeRule, out var rule))
                {
                    if (gameSum % rule == 0)
                    {
                        return true;
                    }
                }
                else if (gameSum % 2 == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A won game clears both sides' points and passes serve to the other side; AddSet may
        /// override both results in the same point.
        /// </summary>
        private void AddGame(Players player)
        {
            addPointGameSetVars.Game = true;
            PlayerScores[player].Games += 1;
            PlayerScores[Players.Player1].Points = 0;
            PlayerScores[Players.Player2].Points = 0;
            addPointGameSetVars.ChangeSides = NeedToChangeSidesOnGameWon();
            addPointGameSetVars.ServerChangesTo = Server.Other();
        }

        /// <summary>
        /// onlyOneSetPlayed is true when the set total is even, so sides change after odd totals.
        /// After a tie-break set, the side that did not start the tie-break serves; otherwise
        /// Player1 serves after an even set total and Player2 after an odd one.
        /// </summary>
        private void AddSet(Players player)
        {
            addPointGameSetVars.Set = true;
            PlayerScores[player].Sets += 1;
            PlayerScores[Players.Player1].Games = 0;
            PlayerScores[Players.Player2].Games = 0;
            bool onlyOneSetPlayed = (PlayerScores[Players.Player1].Sets + PlayerScores[Players.Player2].Sets) % 2 == 0;
            if (SideChangeRule != Constants.NO_SIDECHANGE)
            {
                addPointGameSetVars.ChangeSides = !onlyOneSetPlayed;
            }
            if (TieBreak)
            {
                addPointGameSetVars.ServerChangesTo = TieBreakFirstServer.Other();
            }
            else
            {
                addPointGameSetVars.ServerChangesTo = onlyOneSetPlayed ? Players.Player1 : Players.Player2;
            }
        }

        /// <summary>
        /// Passing serve to a doubles side toggles its slot, so its two members alternate serving
        /// games.
        /// </summary>
        private void ChangeServer(Players player)
        {
            if (PlayerNames[player].Name2 != null)
            {
                if (PlayerServerIds[player] == 0)
                {
                    PlayerServerIds[player] = 1;
                }
                else
                {
                    PlayerServerIds[player] = 0;
                }
            }

            Server = player;
        }

        /// <summary>
        /// Applies one point won by player and returns what it caused. A local point is sent over
        /// SignalR before anything else. The before-point state is then snapshotted into History,
        /// the point, game, set and tie-break rules run, serve and sides are updated, and the point
        /// is stored last. A non-blank historyId replaces the generated point id.
        /// </summary>
        public async Task<Flags> AddPoint(Players player, bool receivedFromSignalR, MatchClient? signalRClient, string historyId = "")
        {
            if (!receivedFromSignalR && signalRClient != null)
            {
                await signalRClient.AddPoint(player);
            }

            // Before-point values, stored alongside the after-point ones.
            bool tieBreak = TieBreak;
            string serverName = ServerName;
            bool playersAreOnStartSides = PlayersAreOnStartSides;
            string pointId = RandomStringGenerator.Instance.GetPointId();
            if (!string.IsNullOrWhiteSpace(historyId))
            {
                pointId = historyId;
            }
            History.Add(new ScoreHistory(
                pointId,
                player,
                Server,
                PlayerServerIds,
                PlayersAreOnStartSides,
                PlayerScores,
                TieBreak,
                TieBreakFirstServer));

            // Fresh results for this point, built with the server's name as it was before the
            // point.
            addPointGameSetVars = new AddPointGameSetVars(ServerName);

            AddPoint(player);
            // A regular game is won at 50 or more outright under WinDirectlyOn50, otherwise only
            // with the opponent at least 20 lower. A tie-break is won at 7 or more with a lead of
            // 2, e.g. 7-5 wins and 7-6 continues.
            if ((!TieBreak && PlayerScores[player].Points >= 50 && (WinDirectlyOn50 || PlayerScores[player.Other()].Points <= PlayerScores[player].Points - 20)) ||
                (TieBreak && PlayerScores[player].Points >= 7 && PlayerScores[player.Other()].Points <= PlayerScores[player].Points - 2))
            {
                AddGame(player);
            }

            if (Sets)
            {
                // At 6-6 in games the tie-break begins, and its first server is whoever the
                // just-won game passed serve to. Otherwise a set is won at 6 or more games with a
                // two-game lead, e.g. 6-4 or 7-5, or at 7-6 after a tie-break.
                if (TieBreakInUse && !TieBreak && PlayerScores[player].Games == 6 && PlayerScores[player.Other()].Games == 6)
                {
                    TieBreak = true;
                    TieBreakFirstServer = addPointGameSetVars.ServerChangesTo ?? Server;
                }
                else if ((PlayerScores[player].Games >= 6 && PlayerScores[player.Other()].Games <= PlayerScores[player].Games - 2)
                    || (TieBreak && PlayerScores[player].Games > 6))
                {
                    AddSet(player);
                    TieBreak = false;
                }
            }
            Flags flags = new Flags
            {
                GameWon = addPointGameSetVars.Game,
                SetWon = addPointGameSetVars.Set
            };

            // ServerChanged is set whenever a next server was chosen, even if it is the side
            // already serving.
            if (addPointGameSetVars.ServerChangesTo != null)
            {
                ChangeServer(addPointGameSetVars.ServerChangesTo.Value);
                flags.ServerChanged = true;
            }

            if (addPointGameSetVars.ChangeSides)
            {
                flags.SideChanged = true;
                PlayersAreOnStartSides = !PlayersAreOnStartSides;
            }

            // Remote points are not stored here. On a failed write, the snapshot is rolled back
            // with receivedFromSignalR true, so no undo is stored or sent, and the failure is
            // rethrown.
            if (!receivedFromSignalR)
            {
                try
                {
                    if (!await StorePoint(pointId, player, addPointGameSetVars.Game, addPointGameSetVars.Set,
                        serverName, tieBreak, playersAreOnStartSides))
                    {
                        throw new Exception("Returened false from StorePoint");
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error in StorePoint");
                    await Undo(true, signalRClient);
                    throw new Exception("Error storing points, action undoed", e);
                }
            }

            return flags;
        }

        /// <summary>
        /// Undo calls Last, which throws on an empty History, so callers check this first.
        /// </summary>
        public bool CanUndo()
        {
            return History.Count > 0;
        }

        /// <summary>
        /// Pops the newest snapshot and restores the whole before-point state from it; the stored
        /// point is removed by its id only for a local undo.
        /// </summary>
        public async Task Undo(bool receivedFromSignalR, MatchClient? signalRClient)
        {
            if (!receivedFromSignalR && signalRClient != null)
            {
                signalRClient.Undo();
            }

            ScoreHistory lastAction = History.Last();
            History.Remove(lastAction);
            PlayerScores = lastAction.PlayerScores;
            Server = lastAction.Server;
            PlayersAreOnStartSides = lastAction.PlayersAreOnStartSides;
            PlayerServerIds = lastAction.PlayerServerIds;
            TieBreak = lastAction.TieBreak;
            TieBreakFirstServer = lastAction.TieBreakFirstServer;
            if (!receivedFromSignalR)
            {
                await StorageFunctions.UndoScore(lastAction.Id);
            }
        }

        /// <summary>
        /// One side's points, games and sets separated by spaces, e.g. "40 5 1".
        /// </summary>
        private string GetPlayerPointsString(Players player)
        {
            return (
                $"{PlayerScores[player].Points} " +
                $"{PlayerScores[player].Games} " +
                $"{PlayerScores[player].Sets}");
        }

        /// <summary>
        /// Writes one point: the winner and partner, the opponents, the before-point values passed
        /// in, and the after-point values read from the live state. Second names are read through
        /// the Team indexer only when present.
        /// </summary>
        private async Task<bool> StorePoint(string id, Players player, bool game, bool set, string server, bool tieBreak, bool playersAreOnStartSides)
        {
            string name1 = PlayerNames[player].Name1;
            string? name2 = null;
            if (PlayerNames[player].Name2 != null)
            {
                name2 = PlayerNames[player][1];
            }

            string against1 = PlayerNames[player.Other()].Name1;
            string? against2 = null;
            if (PlayerNames[player.Other()].Name2 != null)
            {
                against2 = PlayerNames[player.Other()][1];
            }

            return (await StorageFunctions.WriteScore(new TennisPadelApi.Structures.Request.WriteScore
            {
                PointId = id,
                MatchId = MatchId,
                Name = name1,
                Name2 = name2,
                Against = against1,
                Against2 = against2,
                Game = game,
                Set = set,
                Server = server,
                TieBreak = tieBreak,
                PlayersAreOnStartingSide = playersAreOnStartSides,
                PointsGamesSetsP1P2AfterPoint = GetPlayerPointsString(Players.Player1) +
                    " - " + GetPlayerPointsString(Players.Player2),
                ServerAfterPoint = ServerName,
                TieBreakAfterPoint = TieBreak,
                PlayersAreOnStartingSideAfterPoint = PlayersAreOnStartSides
            }));
        }
    }
}
