/*
 * Drives the match scoring screen. It reads the shared Rules object from the app instance, mirrors
 * its names, scores, server and side state into two MatchSide objects and a few bindable flags,
 * and announces changes through the speak callback. AddPoints and Undo send changes through Rules
 * over the SignalR match client, with a rejoin-and-retry path; while Busy is set, both return at
 * once. ShowScreen stores the server rule used when sides are rearranged and hooks the Rules
 * callbacks for remote changes. Ending a match, locally or remotely, clears Rules and the stored
 * latest-match settings, then invokes the game-ended callback.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;

namespace TennisPadelBL.ViewModelBase
{
    public class MatchPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps Players values to screen positions. LeftPlayer and RightPlayer read it, and
        /// ChangeServer is called on it when the server changes.
        /// </summary>
        private readonly UIOrganizer uIOrganizer;
        private readonly Func<string, Task> speak;
        private readonly Action OnGameEnded;

        /// <summary>
        /// Left and Right send their property changes through OnPropertyChanged with a "Left" or
        /// "Right" prefix, so a binding sees names such as LeftPoints.
        /// </summary>
        public readonly MatchSide Left;
        public readonly MatchSide Right;

        /// <summary>
        /// Set by ShowScreen and reused when AddPoints calls ChangeServer after a server change.
        /// </summary>
        private string serverRule = string.Empty;

        public MatchPageViewModel(IAppInstance appInstance,
            Action<string[]> onPropertyChanged,
            bool delayedNotify,
            Func<string, Task> speak,
            Action onGameEnded)
            : base(appInstance, onPropertyChanged, delayedNotify)
        {
            uIOrganizer = new UIOrganizer();
            this.speak = speak;
            Left = new MatchSide(OnPropertyChanged, "Left");
            Right = new MatchSide(OnPropertyChanged, "Right");
            OnGameEnded = onGameEnded;
        }

        private async Task Speak(string toSpeak)
        {
            if (speak != null)
            {
                await speak.Invoke(toSpeak);
            }
        }

        /// <summary>
        /// When undoed is true, the undo notice is spoken and the score always follows it.
        /// Otherwise the score is spoken only if either player has more than zero points, so a
        /// zero-zero point score is not read out. Hyphens are stripped from PointsString before it
        /// is spoken.
        /// </summary>
        private async Task SpeakPoints(bool undoed)
        {
            if (AppInstanceDefault.Rules != null)
            {
                if (undoed)
                {
                    await Speak(GetTranslation("TPMatchPage_UndoPerformed"));
                }

                if (undoed
                    || AppInstanceDefault.Rules.PlayerScores[Players.Player1].Points > 0
                    || AppInstanceDefault.Rules.PlayerScores[Players.Player2].Points > 0)
                {
                    await Speak(AppInstanceDefault.Rules.PointsString.Replace("-", ""));
                }
            }
        }

        private string currentServer = "";
        public string CurrentServer
        {
            get => currentServer;
            set
            {
                if (currentServer != value)
                {
                    currentServer = value;
                    OnPropertyChanged(nameof(CurrentServer));
                }
            }
        }

        private bool setsVisible = true;
        public bool SetsVisible
        {
            get => setsVisible;
            set
            {
                if (setsVisible != value)
                {
                    setsVisible = value;
                    OnPropertyChanged(nameof(SetsVisible));
                }
            }
        }

        private bool gameStarted = false;
        public bool GameStarted
        {
            get => gameStarted;
            set
            {
                if (gameStarted != value)
                {
                    gameStarted = value;
                    OnPropertyChanged(nameof(GameStarted));
                    // GameNotStarted is derived from gameStarted, so its change is raised here
                    // too.
                    OnPropertyChanged(nameof(GameNotStarted));
                }
            }
        }

        public bool GameNotStarted => !gameStarted;

        private bool busy = false;
        /// <summary>
        /// Set while AddPoints or Undo is in progress; both refuse to start while it is true, and
        /// Refresh folds it into CanUndo.
        /// </summary>
        public bool Busy
        {
            get => busy;
            set
            {
                if (busy != value)
                {
                    busy = value;
                    OnPropertyChanged(nameof(Busy));
                }
            }
        }

        private string currentSide = "";
        public string CurrentSide
        {
            get => currentSide;
            set
            {
                if (value != currentSide)
                {
                    currentSide = value;
                    OnPropertyChanged(nameof(CurrentSide));
                }
            }
        }

        private bool canUndo;
        public bool CanUndo
        {
            get => canUndo;
            set
            {
                if (value != canUndo)
                {
                    canUndo = value;
                    OnPropertyChanged(nameof(CanUndo));
                }
            }
        }

        private bool offline = false;
        public bool Offline
        {
            get => offline;
            set
            {
                if (value != offline)
                {
                    offline = value;
                    OnPropertyChanged(nameof(Offline));
                }
            }
        }

        /// <summary>
        /// The Players value shown on each side, looked up through uIOrganizer. Refresh reads these
        /// for every field, so a changed mapping swaps what each side displays.
        /// </summary>
        private Players LeftPlayer => uIOrganizer.Get(Players.Player1);
        private Players RightPlayer => uIOrganizer.Get(Players.Player2);

        /// <summary>
        /// Builds the spoken summary after a game or set. It starts with the singular label and the
        /// winner's names joined by the translated "and". Then comes the plural label, followed by
        /// every player's names and the count from getPoints, in Players enum order. Example: with
        /// games 4 and 2 the tail reads "&lt;names of first&gt; 4 &lt;names of second&gt; 2 ",
        /// trailing space included. Returns an empty string when there are no Rules.
        /// </summary>
        private string GetSetOrGameString(string stringTypeKey,
            string stringTypePluralKey,
            Players winningPlayer,
            Func<PlayerScore, int> getPoints)
        {
            if (AppInstanceDefault.Rules != null)
            {
                var rules = AppInstanceDefault.Rules;
                var sb = new StringBuilder();
                var and = $" {GetTranslation("TP_And")} ";
                sb.Append($"{GetTranslation(stringTypeKey)} {rules.PlayerNames[winningPlayer].GetNameString(and)}. {GetTranslation(stringTypePluralKey)} ");
                foreach (var player in Enum.GetValues<Players>())
                {
                    sb.Append(rules.PlayerNames[player].GetNameString(and));
                    sb.Append(' ');
                    sb.Append(getPoints(rules.PlayerScores[player]));
                    sb.Append(' ');
                }

                return sb.ToString();
            }

            return "";
        }

        public async Task AddPoints(Players player)
        {
            // Does nothing when there is no match, no SignalR helper, or another AddPoints or Undo
            // holds Busy.
            if (AppInstanceDefault.Rules == null || AppInstanceDefault.SignalRHelperDefault == null || Busy)
            {
                return;
            }

            Busy = true;
            Rules.Flags? flags = null;

            var rules = AppInstanceDefault.Rules;
            // player is a screen position. uIOrganizer.Get turns it into the Players value whose
            // score is added, the same mapping LeftPlayer uses for Player1.
            var convertedPlayer = uIOrganizer.Get(player);
            StatusText = "Lisätään piste pelaajalle " + rules.PlayerNames[convertedPlayer].GetNameString(" ") + ".";

            try
            {
                flags = await rules.AddPoint(convertedPlayer, false, AppInstanceDefault.SignalRHelperDefault.GetMatchClient(), "");
            }
            catch (SignalRClientException ex)
            {
                // On a SignalR failure the helper rejoins the match by rules.MatchId, and the same
                // AddPoint call is retried once. If either step throws, the failure is shown and
                // spoken and the method returns before any refresh; the finally block still clears
                // Busy.
                LoggerFactoryDefault.CreateLogger<MatchPageViewModel>()
                    .LogError(ex, "Signal R error adding point");
                StatusText = "Virhe yhteydessä palvelimeen. Yritetään uudelleen.";

                var failed = false;
                try
                {
                    await AppInstanceDefault.SignalRHelperDefault.SignalRReJoinGame(rules.MatchId, 3);
                    flags = await rules.AddPoint(convertedPlayer, false, AppInstanceDefault.SignalRHelperDefault.GetMatchClient(), "");
                }
                catch
                {
                    failed = true;
                }

                if (failed)
                {
                    StatusText = "Virhe yhteydessä palvelimeen.";
                    await Speak("Virhe yhteydessä palvelimeen.");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other failure is retried once with the second AddPoint argument set to true
                // and no rejoin. A second failure ends the method the same way as above.
                LoggerFactoryDefault.CreateLogger<MatchPageViewModel>()
                    .LogError(ex, "Error adding point");
                StatusText = "Virhe yhteydessä palvelimeen. Yritetään uudelleen.";

                var failed = false;
                try
                {
                    flags = await rules.AddPoint(convertedPlayer, true, AppInstanceDefault.SignalRHelperDefault.GetMatchClient(), "");
                }
                catch
                {
                    failed = true;
                }

                if (failed)
                {
                    StatusText = "Virhe yhteydessä palvelimeen.";
                    await Speak("Virhe yhteydessä palvelimeen.");
                    return;
                }
            }
            finally
            {
                // Runs on every path, including the early returns inside the catch blocks. It
                // clears Busy before Refresh, so CanUndo can become true again.
                Busy = false;
            }

            // This line is reached only after an AddPoint call returned. When the server changed,
            // the side mapping is updated before Refresh, so names and scores land on the new
            // sides.
            if (flags!.ServerChanged)
            {
                uIOrganizer.ChangeServer(rules.PlayerNames, rules.Server, serverRule);
            }

            // Refresh runs before speaking, so CurrentServer already holds the new server's text
            // when SpeakFlags reads it.
            Refresh();
            await SpeakPoints(false);
            await SpeakFlags(flags, convertedPlayer);
        }

        /// <summary>
        /// Announces, in this order, a won game, a won set, a side switch and the new server, and
        /// more than one can be spoken for a single point. player must be the Players value that
        /// scored, not a screen position.
        /// </summary>
        private async Task SpeakFlags(Rules.Flags flags, Players player)
        {
            if (flags.GameWon)
            {
                await Speak(GetSetOrGameString("TPMatchPage_Game", "TPMatchPage_Games", player,
                    score => score.Games));
            }

            if (flags.SetWon)
            {
                await Speak(GetSetOrGameString("TPMatchPage_Set", "TPMatchPage_Sets", player,
                    score => score.Sets));
            }

            if (flags.SideChanged)
            {
                await Speak(GetTranslation("TPMatchPage_SwitchSides"));
            }

            if (flags.ServerChanged)
            {
                await Speak(CurrentServer);
            }
        }

        public async Task Undo()
        {
            // Same guards as AddPoints: no match, no SignalR helper, or Busy already set means
            // nothing happens.
            if (AppInstanceDefault.Rules == null || AppInstanceDefault.SignalRHelperDefault == null || Busy)
            {
                return;
            }

            Busy = true;

            var rules = AppInstanceDefault.Rules;
            StatusText = "Perutaan piste.";

            try
            {
                await rules.Undo(false, AppInstanceDefault.SignalRHelperDefault.GetMatchClient());
            }
            catch (SignalRClientException ex)
            {
                // Same recovery as AddPoints: rejoin the match and retry once. Unlike AddPoints, a
                // final failure only sets the status text and speaks nothing.
                LoggerFactoryDefault.CreateLogger<MatchPageViewModel>()
                    .LogError(ex, "Signal R error undo");
                StatusText = "Virhe yhteydessä palvelimeen. Yritetään uudelleen.";

                try
                {
                    await AppInstanceDefault.SignalRHelperDefault.SignalRReJoinGame(rules.MatchId, 3);
                    await rules.Undo(false, AppInstanceDefault.SignalRHelperDefault.GetMatchClient());
                }
                catch
                {
                    StatusText = "Virhe yhteydessä palvelimeen.";
                    return;
                }
            }
            catch (Exception ex)
            {
                // Non-SignalR failures are retried once with the first Undo argument set to true
                // and no rejoin.
                LoggerFactoryDefault.CreateLogger<MatchPageViewModel>()
                    .LogError(ex, "Error undoing");
                StatusText = "Virhe yhteydessä palvelimeen. Yritetään uudelleen.";

                try
                {
                    await rules.Undo(true, AppInstanceDefault.SignalRHelperDefault.GetMatchClient());
                }
                catch
                {
                    StatusText = "Virhe yhteydessä palvelimeen.";
                    return;
                }
            }
            finally
            {
                Busy = false;
            }

            // SpeakPoints(true) announces the undo and always reads the resulting score.
            Refresh();
            await SpeakPoints(true);
        }

        /// <summary>
        /// Assigned to Rules.GameEndedRemotely in ShowScreen. It drops the local Rules, ends the
        /// SignalR match with false, and clears the stored latest match and partition ids and the
        /// SignalR-active flag. Only then does it notify the page.
        /// </summary>
        private async Task GameEndedRemotely()
        {
            if (AppInstanceDefault.Rules != null)
            {
                AppInstanceDefault.Rules = null;
            }
            await AppInstanceDefault.SignalRHelperDefault.EndMatch(false);
            Refresh();
            await LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestMatchId, "");
            await LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestPartitionId, "");
            await LocalStorageDefault.SetBoolean(ILocalStorage.BooleanSetting.SignalRActive, false);
            OnGameEnded.Invoke();
        }

        /// <summary>
        /// Returns false and keeps the match when Rules.EndGame reports failure. Without Rules or a
        /// SignalR helper the end call is skipped, yet the stored match settings are still cleared
        /// and true is returned.
        /// </summary>
        public async Task<bool> EndGame()
        {
            if (AppInstanceDefault.Rules != null && AppInstanceDefault.SignalRHelperDefault != null)
            {
                if (!await AppInstanceDefault.Rules.EndGame(AppInstanceDefault.SignalRHelperDefault))
                {
                    return false;
                }

                AppInstanceDefault.Rules = null;
            }

            Refresh();
            await LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestMatchId, "");
            await LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestPartitionId, "");
            await LocalStorageDefault.SetBoolean(ILocalStorage.BooleanSetting.SignalRActive, false);
            OnGameEnded.Invoke();
            return true;
        }

        /// <summary>
        /// Handler for changes arriving over SignalR through Rules. Every message refreshes the
        /// screen, and Undo and AddPoint also speak the score. AddPoint with both a player and
        /// flags also speaks game, set, side and server news, as a local point does.
        /// </summary>
        private async Task Rules_SignalRChange(Rules.SignalRMessages message, Players? player, Rules.Flags flags)
        {
            Refresh();
            if (message == Rules.SignalRMessages.Undo || message == Rules.SignalRMessages.AddPoint)
            {
                await SpeakPoints(message == Rules.SignalRMessages.Undo);
            }

            if (message == Rules.SignalRMessages.AddPoint && player != null && flags != null)
            {
                await SpeakFlags(flags, player.Value);
            }
        }

        /// <summary>
        /// Copies all displayed state from Rules into the two sides and the page properties, and
        /// each setter notifies only on a real change. A name is marked as serving when it equals
        /// rules.ServerName. NotifyNow then flushes the collected property names when notifications
        /// are delayed. Without Rules nothing is copied or flushed.
        /// </summary>
        private void Refresh()
        {
            if (AppInstanceDefault.Rules == null)
            {
                return;
            }

            var rules = AppInstanceDefault.Rules;
            if (rules != null)
            {
                Left.Name1 = rules.PlayerNames[LeftPlayer].Name1;
                Left.Name1Serving = rules.ServerName == rules.PlayerNames[LeftPlayer].Name1;
                Left.Name2 = rules.PlayerNames[LeftPlayer].Name2;
                Left.Name2Serving = rules.ServerName == rules.PlayerNames[LeftPlayer].Name2;
                Right.Name1 = rules.PlayerNames[RightPlayer].Name1;
                Right.Name1Serving = rules.ServerName == rules.PlayerNames[RightPlayer].Name1;
                Right.Name2 = rules.PlayerNames[RightPlayer].Name2;
                Right.Name2Serving = rules.ServerName == rules.PlayerNames[RightPlayer].Name2;
                Left.Points = rules.GetPointsString(LeftPlayer);
                Right.Points = rules.GetPointsString(RightPlayer);
                Left.Games = rules.PlayerScores[LeftPlayer].Games.ToString();
                Right.Games = rules.PlayerScores[RightPlayer].Games.ToString();
                Left.Sets = rules.PlayerScores[LeftPlayer].Sets.ToString();
                Right.Sets = rules.PlayerScores[RightPlayer].Sets.ToString();
                CurrentServer = string.Format(GetTranslation("TPMatchPage_name0_Serves"), rules.ServerName);
                CurrentSide = rules.PlayersAreOnStartSides
                    ? GetTranslation("TPMatchPage_OriginalSides")
                    : GetTranslation("TPMatchPage_ReverseSides");
                // Undo is offered only when Rules allows it and no add or undo is running.
                CanUndo = rules.CanUndo() && !Busy;
                SetsVisible = rules.Sets;
                GameStarted = true;
            }

            NotifyNow();
        }

        /// <summary>
        /// Rebuilds Rules from storage for the same match id, using storage functions for the
        /// current Rules' player id. A null result from InitWithMatchId leaves the existing Rules
        /// in place, and without current Rules nothing happens.
        /// </summary>
        public async Task ReloadRules()
        {
            if (AppInstanceDefault.Rules != null)
            {
                var matchId = AppInstanceDefault.Rules.MatchId;
                var playerId = AppInstanceDefault.Rules.StorageFunctions.PlayerId;
                var rules = await Rules.InitWithMatchId(matchId, AppInstanceDefault.GetStorageFunctions(playerId), LoggerFactoryDefault);
                if (rules != null)
                {
                    AppInstanceDefault.Rules = rules;
                }
            }
        }

        /// <summary>
        /// Stores serverRule for later ChangeServer calls, arranges the sides for the current
        /// server, attaches the SignalR-change and remote-end handlers to Rules, then refreshes.
        /// GameStarted ends up true only when a match is loaded.
        /// </summary>
        public void ShowScreen(string serverRule)
        {
            this.serverRule = serverRule;
            if (AppInstanceDefault.Rules != null)
            {
                uIOrganizer.ChangeServer(AppInstanceDefault.Rules.PlayerNames, AppInstanceDefault.Rules.Server, serverRule);
                AppInstanceDefault.Rules.OnSignalRChange = Rules_SignalRChange;
                AppInstanceDefault.Rules.GameEndedRemotely = GameEndedRemotely;
                SetsVisible = AppInstanceDefault.Rules.Sets;
                Refresh();
            }

            GameStarted = AppInstanceDefault.Rules != null;
        }
    }

    /// <summary>
    /// Bindable state for one side of the court: up to two names, which of them serves, and points,
    /// games and sets as strings. Each setter notifies only when the value changes and passes
    /// propertyPrefix plus the property name to the callback; for example, "Right" with Games gives
    /// "RightGames".
    /// </summary>
    public class MatchSide
    {
        private readonly Action<string> onPropertyChanged;
        private readonly string propertyPrefix;

        public MatchSide(Action<string> onPropertyChanged, string propertyPrefix)
        {
            this.onPropertyChanged = onPropertyChanged;
            this.propertyPrefix = propertyPrefix;
            name1 = "";
            name2 = "";
            points = "";
            games = "";
            sets = "";
        }

        private void OnPropertyChanged(string property)
        {
            onPropertyChanged(propertyPrefix + property);
        }

        private string name1;
        public string Name1
        {
            get => name1;
            set
            {
                if (name1 != value)
                {
                    name1 = value;
                    OnPropertyChanged(nameof(Name1));
                }
            }
        }

        private string name2;
        public string Name2
        {
            get => name2;
            set
            {
                if (name2 != value)
                {
                    name2 = value;
                    OnPropertyChanged(nameof(Name2));
                    // Name2Visible depends on Name2, so its change is announced at the same time;
                    // an empty second name reports the name as hidden.
                    OnPropertyChanged(nameof(Name2Visible));
                }
            }
        }

        public bool Name2Visible => !string.IsNullOrEmpty(Name2);

        private bool name1Serving = false;
        public bool Name1Serving
        {
            get => name1Serving;
            set
            {
                if (name1Serving != value)
                {
                    name1Serving = value;
                    OnPropertyChanged(nameof(Name1Serving));
                }
            }
        }

        private bool name2Serving = false;
        public bool Name2Serving
        {
            get => name2Serving;
            set
            {
                if (name2Serving != value)
                {
                    name2Serving = value;
                    OnPropertyChanged(nameof(Name2Serving));
                }
            }
        }

        private string points;
        public string Points
        {
            get => points;
            set
            {
                if (points != value)
                {
                    points = value;
                    OnPropertyChanged(nameof(Points));
                }
            }
        }

        private string games;
        public string Games
        {
            get => games;
            set
            {
                if (games != value)
                {
                    games = value;
                    OnPropertyChanged(nameof(Games));
                }
            }
        }

        private string sets;
        public string Sets
        {
            get => sets;
            set
            {
                if (sets != value)
                {
                    sets = value;
                    OnPropertyChanged(nameof(Sets));
                }
            }
        }
    }
}
