/*
 * Keeps a roster of player names in local storage, builds the two sides of a match from it, and
 * then either starts a new game or resumes the stored latest one. Adding a player writes the whole
 * list back through SetPlayers and puts the name on the first empty side. ShowScreen reloads the
 * list and decides whether the resume option is offered. StartNewGame and ResumeLastMatch both
 * place a Rules object on the shared app instance, start SignalR pairing when stored pairs exist,
 * and then call the navigation callback. Each failure path shows the same alert and clears Busy.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;
using TennisPadelApi;
using static TennisPadelBL.ILocalStorage;

namespace TennisPadelBL.ViewModelBase
{
    public class PlayersPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Callbacks supplied by the page: NavigateToMain moves to the main screen, and
        /// DisplayAlert takes a title, a message and button text, each translated here through
        /// GetTranslation.
        /// </summary>
        private Action NavigateToMain;
        private Action<string, string, string> DisplayAlert;
        private bool busy;
        public bool Busy
        {
            get { return busy; }
            set
            {
                if (busy != value)
                {
                    busy = value;
                    OnPropertyChanged(nameof(Busy));
                    // ResumeLastMatchVisible reads Busy, so a change of Busy must also refresh
                    // that binding.
                    OnPropertyChanged(nameof(ResumeLastMatchVisible));
                }
            }
        }

        private bool waitingForPairs;
        public bool WaitingForPairs
        {
            get { return waitingForPairs; }
            set
            {
                // Unlike the other setters, this one notifies on every assignment, even when the
                // value is unchanged.
                waitingForPairs = value;
                OnPropertyChanged(nameof(WaitingForPairs));
            }
        }

        private bool resumeLastMatchVisible;
        public bool ResumeLastMatchVisible
        {
            // The resume option is hidden while an operation runs, whatever the stored flag says.
            get { return !Busy && resumeLastMatchVisible; }
            set
            {
                if (resumeLastMatchVisible != value)
                {
                    resumeLastMatchVisible = value;
                    OnPropertyChanged(nameof(ResumeLastMatchVisible));
                }
            }
        }

        private string newPlayer;
        public string NewPlayer
        {
            get { return newPlayer; }
            set
            {
                if (newPlayer != value)
                {
                    newPlayer = value;
                    OnPropertyChanged(nameof(NewPlayer));
                }
            }
        }
        private string matchType;
        public string MatchType
        {
            get { return matchType; }
            set
            {
                if (matchType != value)
                {
                    matchType = value;
                    OnPropertyChanged(nameof(MatchType));
                }
            }
        }
        /// <summary>
        /// Choices for the match-type picker; ShowScreen announces them and then assigns the stored
        /// selection.
        /// </summary>
        public List<string> MatchTypes = new List<string>()
        {
            Constants.TENNIS,
            Constants.PADEL
        };
        public PlayersPageViewModel(IAppInstance appInstance, Action<string[]> onPropertyChanged, bool delayedNotify, Action navigateToMain, Action<string, string, string> displayAlert) :
            base(appInstance, onPropertyChanged, delayedNotify)
        {
            NavigateToMain = navigateToMain;
            DisplayAlert = displayAlert;
            newPlayer = "";
            matchType = "";

            Players = new();
            Player1s = new();
            Player2s = new();
        }
        /// <summary>
        /// A new logger is created from the factory on each access.
        /// </summary>
        private ILogger<PlayersPageViewModel> Logger => LoggerFactoryDefault.CreateLogger<PlayersPageViewModel>();

        public bool CanAddPlayer(object _)
        {
            // Only the exact empty string is rejected, and the duplicate check uses ordinary
            // string equality, so "a" and "A" count as different players.
            return NewPlayer != "" && !Players.Contains(NewPlayer);
        }

        /// <summary>
        /// Command entry point: the parameter is ignored and the Task-returning overload does the
        /// work.
        /// </summary>
        public async void AddPlayer(object _)
        {
            await AddPlayer();
        }

        public async Task AddPlayer()
        {
            // Checked again because this overload can be called without CanAddPlayer having run.
            if (!Players.Contains(NewPlayer))
            {
                Players.Add(NewPlayer);
                // The roster is persisted before the side assignment below, which is held only in
                // memory.
                await SetPlayers();
                // Each side gets a player only while it is empty. Adding A, then B, then C gives
                // Player1s [A] and Player2s [B], and C stays only in Players.
                if (Player1s.Count == 0)
                {
                    Player1s.Add(NewPlayer);
                }
                else if (Player2s.Count == 0)
                {
                    Player2s.Add(NewPlayer);
                }
                NewPlayer = "";
                OnPropertyChanged(nameof(Player1s));
                OnPropertyChanged(nameof(Player2s));
            }
        }

        public async void RemovePlayer(string player)
        {
            // The name is removed from the roster and from both sides; removing a name that is not
            // present leaves each collection unchanged.
            Players.Remove(player);
            await SetPlayers();
            Player1s.Remove(player);
            Player2s.Remove(player);
            OnPropertyChanged(nameof(Player1s));
            OnPropertyChanged(nameof(Player2s));
        }

        public ObservableCollection<string> Players { get; set; }
        public ObservableCollection<string> Player1s { get; set; }
        public ObservableCollection<string> Player2s { get; set; }

        public async Task ShowScreen()
        {
            Busy = true;
            WaitingForPairs = false;
            // While this page is shown, a completed SignalR game join sends the user to the main
            // screen through the same callback that StartNewGame uses.
            AppInstanceDefault.SignalRHelperDefault.OnAfterGameJoined = NavigateToMain;

            await GetPlayers();
            string latestMatchId = await LocalStorageDefault.GetString(StringSetting.LatestMatchId);
            // Resume is offered only when a match id is stored and it is not the match already
            // loaded. Stored "m1" with Rules null compares "" to "m1" and shows the option; stored
            // "m1" with Rules.MatchId "m1" hides it.
            if (string.IsNullOrWhiteSpace(latestMatchId) || (AppInstanceDefault.Rules?.MatchId ?? "") == latestMatchId)
            {
                ResumeLastMatchVisible = false;
            }
            else
            {
                ResumeLastMatchVisible = true;
            }

            OnPropertyChanged(nameof(MatchTypes));
            // Loads the stored match type; unlike the settings page, this setter does not write
            // back to storage.
            MatchType = await LocalStorageDefault.GetString(StringSetting.TennisOrPadel);

            OnPropertyChanged(nameof(SpecialVersionVisible));
            OnPropertyChanged(nameof(SpecialVersion));
            OnPropertyChanged(nameof(ResumeLastMatchVisible));

            OnPropertyChanged(nameof(Player1s));
            OnPropertyChanged(nameof(Player2s));
            Busy = false;
        }

        public async Task GetPlayers()
        {
            // The old collection is cleared and then replaced by a new instance, so the Players
            // notification is needed for bindings to pick up the new object. Player1s and Player2s
            // are not reloaded here.
            Players.Clear();
            List<string> players = await LocalStorageDefault.GetObject(ObjectSetting.Players, new List<string>());
            Players = new ObservableCollection<string>(players);
            OnPropertyChanged(nameof(Players));
        }
        public async Task SetPlayers()
        {
            // An empty roster also resets the stored left-side player to the empty string.
            if (Players.Count > 0)
            {
                await LocalStorageDefault.SetObject(ObjectSetting.Players, Players.ToList());
            }
            else
            {
                await LocalStorageDefault.SetObject(ObjectSetting.Players, new List<string>());
                await LocalStorageDefault.SetString(StringSetting.PlayerOnLeft, "");
            }
        }

        public async Task EndGame()
        {
            // The running game is ended through SignalR only when both a Rules object and a helper
            // exist. The stored resume data is cleared in every case, so the next ShowScreen hides
            // the resume option.
            if (AppInstanceDefault.Rules != null && AppInstanceDefault.SignalRHelperDefault != null)
            {
                await AppInstanceDefault.Rules.EndGame(AppInstanceDefault.SignalRHelperDefault);
                AppInstanceDefault.Rules = null;
            }
            await LocalStorageDefault.SetString(StringSetting.LatestMatchId, "");
            await LocalStorageDefault.SetString(StringSetting.LatestPartitionId, "");
            await LocalStorageDefault.SetBoolean(BooleanSetting.SignalRActive, false);
        }

        /// <summary>
        /// A game needs at least one name on each side.
        /// </summary>
        public bool CanStartNewGame(object _) => Player1s.Count > 0 && Player2s.Count > 0;

        public async void StartNewGame(object _)
        {
            await StartNewGame();
        }

        public async Task StartNewGame()
        {
            Busy = true;

            // Same rule as CanStartNewGame, checked again for direct callers; Busy is reset before
            // returning.
            if (Player1s.Count == 0 || Player2s.Count == 0)
            {
                Busy = false;
                return;
            }

            // The stored partition key serves as the player id for storage functions and pairing.
            string playerId = await AppInstanceDefault.LocalStorageDefault.GetString(StringSetting.PartitionKey);
            string matchId = RandomStringGenerator.Instance.GetMatchId();

            // The new id is stored as the latest match before the game is created in the try block
            // below.
            await AppInstanceDefault.LocalStorageDefault.SetString(StringSetting.LatestMatchId, matchId);

            // Each side becomes a Team built from its current side collection.
            Dictionary<TennisPadel_ClientServerShared.Players, Team> players = new Dictionary<TennisPadel_ClientServerShared.Players, Team>()
            {
                { TennisPadel_ClientServerShared.Players.Player1, new Team(Player1s) },
                { TennisPadel_ClientServerShared.Players.Player2, new Team(Player2s) }
            };
            try
            {
                IStorageFunctions storageFunctions = AppInstanceDefault.GetStorageFunctions(playerId);
                // Scoring options come from the stored settings; the GoldenPoint setting feeds the
                // winDirectlyOn50 argument.
                AppInstanceDefault.Rules = await Rules.InitializeNewGame(
                    matchId: matchId,
                    sets: await AppInstanceDefault.LocalStorageDefault.GetBoolean(BooleanSetting.Sets),
                    winDirectlyOn50: await AppInstanceDefault.LocalStorageDefault.GetBoolean(BooleanSetting.GoldenPoint),
                    tieBreakInUse: await AppInstanceDefault.LocalStorageDefault.GetBoolean(BooleanSetting.Tiebreak),
                    sideChangeRule: await AppInstanceDefault.LocalStorageDefault.GetString(StringSetting.SideChange),
                    matchType: MatchType,
                    players: players,
                    loggerFactory: LoggerFactoryDefault,
                    storageFunctions: storageFunctions);

                // When any stored pairs are returned, WaitingForPairs is raised and SignalR
                // pairing starts for this match and player id. With none, the game goes on without
                // pairing.
                var pairs = await storageFunctions.RetrievePairs();
                if (pairs != null && pairs.Count > 0)
                {
                    WaitingForPairs = true;
                    await AppInstanceDefault.SignalRHelperDefault.StartPairs(pairs, matchId, playerId);
                }

            }
            catch (SignalRClientException signalRClientException)
            {
                // SignalR failures are handled apart from other exceptions, through
                // OnSignalRException.
                OnSignalRException(signalRClientException);
                Busy = false;
                return;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error calling Api CopyMatchWithScores");
                DisplayAlert(GetTranslation("TP_Error"), GetTranslation("TP_StartGameFailedErrorMessage"), GetTranslation("TP_Ok"));
                Busy = false;
                return;
            }
            // Navigation is reached only when no exception was caught.
            NavigateToMain();
            Busy = false;
        }

        public async void ResumeLastMatch(object _)
        {
            await ResumeLastMatch();
        }

        public async Task ResumeLastMatch()
        {
            Busy = true;
            string latestMatchId = await LocalStorageDefault.GetString(StringSetting.LatestMatchId);
            string latestPlayerId = await LocalStorageDefault.GetString(StringSetting.LatestPartitionId);

            // Ei pitäisi tapahtua koskaan, mutta on mahdollista että latest pelaaja id ei ole tiedossa.
            if (string.IsNullOrWhiteSpace(latestPlayerId))
            {
                latestPlayerId = await LocalStorageDefault.GetString(StringSetting.PartitionKey);
            }
            // The SignalR flag is read before Rules is rebuilt, and below it decides whether a
            // rejoin is attempted.
            bool signalRActive = await LocalStorageDefault.GetBoolean(BooleanSetting.SignalRActive);
            try
            {
                Rules? rules = await Rules.InitWithMatchId(
                    matchId: latestMatchId,
                    storageFunctions: AppInstanceDefault.GetStorageFunctions(latestPlayerId),
                    loggerFactory: LoggerFactoryDefault);
                // On a null result the stored resume data is cleared and the option hidden, so
                // ShowScreen will not offer this match again.
                if (rules == null)
                {
                    DisplayAlert(GetTranslation("TP_Error"), GetTranslation("TP_StartGameFailedErrorMessage"), GetTranslation("TP_Ok"));
                    await LocalStorageDefault.SetString(StringSetting.LatestMatchId, "");
                    await LocalStorageDefault.SetString(StringSetting.LatestPartitionId, "");
                    await LocalStorageDefault.SetBoolean(BooleanSetting.SignalRActive, false);
                    Busy = false;
                    ResumeLastMatchVisible = false;

                    return;
                }
                AppInstanceDefault.Rules = rules;
            }
            catch (Exception ex)
            {
                // Any Rules loaded before this call is dropped as well, so no match stays loaded
                // after a failure.
                AppInstanceDefault.Rules = null;
                Logger.LogError(ex, "Error resuming match {matchId}", latestMatchId);
                DisplayAlert(GetTranslation("TP_Error"), GetTranslation("TP_StartGameFailedErrorMessage"), GetTranslation("TP_Ok"));
                Busy = false;
                return;
            }

            if (AppInstanceDefault.SignalRHelperDefault != null)
            {
                try
                {
                    bool reJoinSucceeded = false;
                    // A rejoin is tried only when the stored flag says SignalR was active, passing
                    // 3 as the seconds argument.
                    if (signalRActive)
                    {
                        reJoinSucceeded = await AppInstanceDefault.SignalRHelperDefault.SignalRReJoinGame(
                           matchId: latestMatchId,
                           seconds: 3);
                    }

                    if (!reJoinSucceeded)
                    {
                        // Maybe we could rejoin, maybe we couldnt. So use this way to get pairs.
                        var pairs = await AppInstanceDefault.Rules.StorageFunctions.RetrievePairs();
                        // Same pairing step as StartNewGame, using the resumed match id and
                        // partition id.
                        if (pairs != null && pairs.Count > 0)
                        {
                            WaitingForPairs = true;
                            await AppInstanceDefault.SignalRHelperDefault.StartPairs(pairs, latestMatchId, latestPlayerId);
                        }
                    }
                }
                catch (SignalRClientException signalRClientException)
                {
                    OnSignalRException(signalRClientException);
                    Busy = false;
                    return;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error rejoining match {matchId}", latestMatchId);
                    DisplayAlert(GetTranslation("TP_Error"), GetTranslation("TP_StartGameFailedErrorMessage"), GetTranslation("TP_Ok"));
                    Busy = false;
                    return;
                }
            }

            Busy = false;
            NavigateToMain();
        }

        /// <summary>
        /// Shared by both flows: it logs the exception and shows the generic start-failed alert,
        /// and the caller resets Busy.
        /// </summary>
        public void OnSignalRException(SignalRClientException signalRClientException)
        {
            Logger.LogError(signalRClientException, "SignalR error");
            DisplayAlert(GetTranslation("TP_Error"), GetTranslation("TP_StartGameFailedErrorMessage"), GetTranslation("TP_Ok"));
        }

    }
}
