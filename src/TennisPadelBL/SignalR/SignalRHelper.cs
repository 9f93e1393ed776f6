/*
 * Holds at most one ConnectClient and one MatchClient for an app instance and moves the app
 * between them. GetOrInitConnectionClient creates the ConnectClient once and wires its match-info
 * and notify-started callbacks back into this class. OnMatchInfoReceived loads the match rules
 * from storage, records the match in local storage and joins. SignalRStartGame sends match info to
 * another app and can optionally join as well. JoinMatchClient is the only place that sets a new
 * MatchClient: it reuses the client for the same match, otherwise starts one, registers the rules
 * with its events and pings. EndMatch drops the MatchClient and sets the ConnectClient listening
 * again.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;
using TennisPadelApi.Structures.Response;

namespace TennisPadelBL.SignalR
{
    public class SignalRHelper
    {
        private ConnectClient? connectClient; 
        private MatchClient? matchClient;
        /// <summary>
        /// The field is static, so this guard is shared by every SignalRHelper in the process.
        /// </summary>
        private static bool initializing = false;
        public Action? OnAfterGameJoined { get; set; }
        public IAppInstance AppInstance { get; private set; }
        public SignalRHelper(IAppInstance appInstance)
        {
            this.AppInstance = appInstance;
        }
        /// <summary>
        /// Reading returns null before the ConnectClient exists. Setting the value at that point
        /// throws.
        /// </summary>
        public ConnectClient.CodeReceived? OnCodeReceived 
        {
            get
            {
                return connectClient?.OnCodeReceived; 
            }
            set
            {
                if (connectClient != null)
                {
                    connectClient.OnCodeReceived = value;
                }
                else
                {
                    throw new ArgumentException("ConnectClient must be initialized");
                }
            }
        }
        public Action<SignalRClientException>? OnSignalRException { get; set; }

        public async Task<ConnectClient> GetOrInitConnectionClient()
        {
            // A second call while the first is still awaiting Start throws instead of creating a
            // second ConnectClient. The finally block clears the flag whatever the outcome.
            if (initializing)
            {
                throw new Exception("Duplicate call to GetOrInitiConnectionClient");
            }
            initializing = true;
            try
            {
                if (connectClient == null)
                {
                    // Created only once. Later calls reuse it and at most attach a missing logger.
                    connectClient = await ConnectClient.Start(AppInstance.SignalRConnectionClientUrl, AppInstance.AppId);
                    connectClient.OnMatchInfoReceived = OnMatchInfoReceived;
                    connectClient.OnNotifyStartedReceived = OnNotifyStartedReceived;
                }
                // A logger can be attached on a later call if LoggerFactoryDefault was null when
                // the client was created.
                if (connectClient.Logger == null)
                {
                    var loggerFactory = AppInstance.LoggerFactoryDefault;
                    if (loggerFactory != null)
                        connectClient.Logger = loggerFactory.CreateLogger<ConnectClient>();
                }

                return connectClient;
            }
            catch (Exception e)
            {
                AppInstance.LoggerFactoryDefault?.CreateLogger<SignalRHelper>()?.LogError(e, "Error initializing connect client");
                throw new Exception("Error initializing connect client", e);
            }
            finally
            {
                initializing = false;
            }
        }
        /// <summary>
        /// Join game request from other device
        /// </summary>
        public async Task<bool> OnMatchInfoReceived(string matchId, string partitionKey)
        {
            // Without a logger factory nothing can be loaded or joined, so the request is refused.
            if (AppInstance == null || AppInstance.LoggerFactoryDefault == null)
            {
                return false;
            }
            // Already attached to this match, so neither the rules nor the settings are reloaded.
            if (this.matchClient?.MatchId == matchId)
            {
                return true;
            }

            IStorageFunctions storageFunctions = AppInstance.GetStorageFunctions(partitionKey);
            var rulesOtherDevice = await Rules.InitWithMatchId(matchId, storageFunctions, AppInstance.LoggerFactoryDefault);
            if (rulesOtherDevice == null)
            {
                return false;
            }
            // The rules are replaced before joining, because JoinMatchClient registers
            // AppInstance.Rules with the new client's events.
            AppInstance.Rules = rulesOtherDevice;
            // These values are stored before joining, so they are saved even when the join ping
            // gets no answer.
            await AppInstance.LocalStorageDefault.SetBoolean(ILocalStorage.BooleanSetting.SignalRActive, true);
            await AppInstance.LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestMatchId, matchId);
            await AppInstance.LocalStorageDefault.SetString(ILocalStorage.StringSetting.LatestPartitionId, partitionKey);

            // Waits up to 30 seconds for a Pong from another participant. OnAfterGameJoined runs
            // only when one arrives.
            var ok = await this.JoinMatchClient(matchId, 30);
            if (ok && OnAfterGameJoined != null)
            {         
                OnAfterGameJoined.Invoke();
            }
            return ok;
        }
        private async Task OnNotifyStartedReceived(string requestedUserId)
        {
            if (AppInstance.Rules != null)
            {
                // The current rules supply both the match id and the partition key, which is taken
                // from StorageFunctions.PlayerId.
                await SignalRStartGame(requestedUserId, AppInstance.Rules.MatchId, AppInstance.Rules.StorageFunctions.PlayerId, true);
            }
        }

        /// <summary>
        /// Notify other devices I'm involved
        /// </summary>
        public async Task<bool> SignalRStartGame(string requestedUserId, string matchId, string partitionKey, bool joinMatchClient = true, int seconds = 30)
        {
            var connectClient = this.connectClient;
            if (connectClient == null)
            {
                return false;
            }
            // Match info is sent before any join attempt, even when joining later returns false.
            await connectClient.SendMatchInfo(requestedUserId, matchId, partitionKey);
            if (joinMatchClient)
            {
                // Any existing MatchClient counts as joined, even one for a different match; only
                // JoinMatchClient compares match ids.
                if (this.matchClient != null)
                {
                    return true;
                }
                return await this.JoinMatchClient(matchId, seconds);
            }
            else
                return true;
        }

        /// <summary>
        /// App has been wakepup, don't notify others, just join to match
        /// </summary>
        public async Task<bool> SignalRReJoinGame(string matchId, int seconds = 3)
        {
            // Skips SendMatchInfo and uses a short 3-second ping budget by default.
            return await this.JoinMatchClient(matchId, seconds);
        }

        /// <summary>
        /// Match owner órganized, notify others
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task NotifyStarted(string masterAppId)
        {
            //SignalR notify pairs that I'm starting the game
            var connectClient = await this.GetOrInitConnectionClient();
            if (connectClient == null)
            {
                throw new InvalidOperationException("connectClient is null");
            }
            await connectClient.NotifyStarted(masterAppId);
        }
        /// <summary>
        /// Join SignalR client for this match
        /// </summary>
        private async Task<bool> JoinMatchClient(string matchId, int seconds = 3)
        {
            if (AppInstance.Rules == null || AppInstance.LoggerFactoryDefault == null)
            {
                return false;
            }
            if (matchClient != null)
            {
                // Same match: the existing client is kept and no ping is sent.
                if (matchClient.MatchId == matchId)
                {
                    return true;
                }
                else
                {
                    // The old client is stopped and disposed before the replacement is started.
                    matchClient.Close();
                    matchClient.Dispose();
                }
            }
            this.matchClient = await MatchClient.Start(this.AppInstance.SignalRMatchClientUrl, matchId, AppInstance.LoggerFactoryDefault);
            AppInstance.Rules.RegisterToSignalRGameEvents(this.matchClient);
            // The result tells whether another user's Pong arrived within the time allowed. A
            // false result still leaves the new client in place.
            return await this.matchClient.PingIsAlive(false, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// End game, close match signalR event
        /// </summary>
        public async Task EndMatch(bool notifyOthers)
        {
            if (matchClient != null)
            {
                if (notifyOthers)
                {
                    // Other devices are told through a SettingsChanged event before this client
                    // closes.
                    await matchClient.SettingsChanged();
                }
                matchClient.Close();
                matchClient.Dispose();
            }
            this.matchClient = null;
            if (this.connectClient != null)
            {
                // The ConnectClient goes back to listening even when no MatchClient existed.
                this.connectClient.Listening = true;
            }
        }
        public MatchClient? GetMatchClient()
        {
            return this.matchClient;
        }

        public async Task StartPairs(List<RetrievePairs> pairs, string matchId, string playerId)
        {
            // Sends match info to every pair at once without joining; each call's bool result is
            // ignored.
            await Parallel.ForEachAsync(pairs, async (pair, ctoken) =>
            {
                await SignalRStartGame(pair.AppId, matchId, playerId, false);
            });
            // Joins once, after all pairs have been notified, with a 10-second ping budget.
            await this.JoinMatchClient(matchId, 10);
        }
    }
}
