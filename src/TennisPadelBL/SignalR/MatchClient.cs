/*
 * Connects to a SignalR hub for one match under a client-side user id and relays the hub's
 * AddPoint, Undo and SettingsChanged events to callbacks set by the caller. It also sends the same
 * three events for its match. The constructor is private: Start builds the client, and
 * StartInternal registers all handlers, opens the connection and invokes JoinMatch with the match
 * id; if any of that fails, the client is disposed. Each incoming event carries a sender id, and
 * events whose id equals this client's UserId are ignored. PingIsAlive sends Ping and waits for a
 * Pong, delivered through the private OnPong slot, to tell whether another participant answers.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;

namespace TennisPadelBL.SignalR
{
    /// <summary>
    /// Client listening to match events
    /// </summary>
    public class MatchClient : IClientBase, IDisposable
    {
        private readonly ILogger logger;
        private readonly HubConnection connection;
        public string Endpoint { get; private set; }
        public string UserId { get; private set; }
        public string MatchId { get; private set; }
        
        private MatchClient(string signalRUrl, string matchId, ILogger<MatchClient> logger)
        {
            this.Endpoint = signalRUrl;
            // The id is obtained once per client and cannot change afterwards. It is sent in the
            // connection header and compared with sentUserId in every event handler.
            this.UserId = RandomStringGenerator.Instance.GetAppId();
            this.MatchId = matchId;
            // Logs through the parameter, because the logger field is only assigned at the end of
            // the constructor.
            logger.LogInformation("Match id {MatchId} Temporary user id {UserId}", MatchId, UserId);

            this.connection = new HubConnectionBuilder()
                .WithUrl(signalRUrl, options =>
                {
                    // Every connection attempt carries the user id in this header.
                    options.Headers.Add("X-NameSignalR", UserId);
                })
                .WithAutomaticReconnect()
                .Build();
            this.logger = logger;
        }

        /// <summary>
        /// This is the only way to get an instance. If registering handlers, connecting or joining
        /// fails, the new client is disposed before the SignalRClientException is rethrown.
        /// </summary>
        public static async Task<MatchClient> Start(string signalRUrl, string matchId, ILoggerFactory loggerFactory)
        {
            var signalRClient = new MatchClient(signalRUrl, matchId, loggerFactory.CreateLogger<MatchClient>());
            try
            {
                await signalRClient.StartInternal();
            }
            catch
            {
                signalRClient.Dispose();
                throw;
            }
            return signalRClient;
        }
        public void Close()
        {
            // StopAsync is started but not awaited, so Close returns before the connection has
            // stopped.
            _ = connection.StopAsync();
        }
        /// <summary>
        /// These callbacks run only for events from other users. While a callback is null, its
        /// event is only logged.
        /// </summary>
        public Func<Players, Task>? OnAddPoint { get; set; }
        public Func<Task>? OnUndo { get; set; }
        public Func<Task>? OnSettingsChanged { get; set; }
        /// <summary>
        /// Non-null only during one wait in the private PingIsAlive. A Pong that arrives while it
        /// is null is dropped.
        /// </summary>
        private Action<string>? OnPong { get; set; }

        /// <summary>
        /// Start listening
        /// </summary>
        /// <exception cref="SignalRClientException"></exception>
        private async Task StartInternal()
        {
            string AddPointMethod = "AddPoint";
            // Handlers are registered before StartAsync below, so they are in place as soon as the
            // connection is live.
            connection.On<Players, string>(AddPointMethod, async (player, sentUserId) =>
            {
                Trace.WriteLine($"SignalR {AddPointMethod} player {player} sentUserId {sentUserId} currUser {UserId}");
                logger.LogInformation("SignalR {addPointMethod} player {player} sentUserId {sentUserId}", AddPointMethod, player, sentUserId);
                // A sender id equal to UserId is skipped; any other id, including null, reaches
                // OnAddPoint.
                if (sentUserId != UserId)
                {
                    if (OnAddPoint != null)
                    {
                        await OnAddPoint.Invoke(player);
                    }
                }
            });

            string UndoMethod = "Undo";
            connection.On<string>(UndoMethod, async (sentUserId) =>
            {
                logger.LogInformation("SignalR {undoMethod}. sentUserId {sentUserId}", UndoMethod, sentUserId);
                if (sentUserId != UserId)
                {
                    if (OnUndo != null)
                    {
                        await OnUndo.Invoke();
                    }
                }
            });

            string SettingsChangedMethod = "SettingsChanged";
            connection.On<string>(SettingsChangedMethod, async (sentUserId) =>
            {
                logger.LogInformation("SignalR {settingsChangedMethod}. sentUserId {sentUserId}", SettingsChangedMethod, sentUserId);
                if (sentUserId != UserId)
                {
                    if (OnSettingsChanged != null)
                    {
                        await OnSettingsChanged.Invoke();
                    }
                }
            });

            string PingMethod = "Ping";
            // Replies to every Ping without checking the sender, passing the received id back
            // through Pong.
            connection.On<string>(PingMethod, async (pingSentUserId) =>
            {
                Trace.WriteLine($"SignalR {PingMethod}. pingSentUserId {pingSentUserId}");
                await connection.InvokeAsync("Pong", pingSentUserId);
            });

            string pongMethod = "Pong";
            connection.On<string>(pongMethod, (pongSenderUserId) =>
            {
                Trace.WriteLine($"SignalR {pongMethod}. pongSenderUserId {pongSenderUserId}");
                // The id is judged in the private PingIsAlive, which accepts it when acceptSelf is
                // true or the id differs from UserId.
                OnPong?.Invoke(pongSenderUserId);
            });

            try
            {
                logger.LogInformation("Start SignalR {UserId} {Endpoint}", UserId, Endpoint);
                // JoinMatch is a hub call, so the connection has to be started first. A failure in
                // either step is wrapped in SignalRClientException.
                await connection.StartAsync();
                await connection.InvokeAsync("JoinMatch", MatchId);
            }
            catch (Exception e)
            {
                throw new SignalRClientException("Error starting SignalR client", this, e);
            }
        }

        /// <summary>
        /// Client adds point
        /// </summary>
        /// <param name="player">Team1 or Team2</param>
        /// <exception cref="SignalRClientException"></exception>
        public virtual async Task AddPoint(Players player)
        {
            try
            {
                string addPointMethod = "AddPoint";
                logger.LogInformation("SignalR {method}, player {player} match {MatchId}", addPointMethod, player, MatchId);
                // Any failure, for example calling on a connection that is not started or has been
                // stopped, is wrapped in SignalRClientException.
                await connection.InvokeAsync(addPointMethod, MatchId, player);
            }
            catch (Exception e)
            {
                throw new SignalRClientException("Error in AddPoint", this, e);
            }
        }

        public async Task Undo()
        {
            try
            {
                string undoMethod = "Undo";
                logger.LogInformation("SignalR {method}, match {MatchId}", undoMethod, MatchId);
                // Sends only the match id; the sender is identified by the connection's header.
                await connection.InvokeAsync(undoMethod, MatchId);
            }
            catch (Exception e)
            {
                throw new SignalRClientException("Error in AddPoint", this, e);
            }
        }

        public async Task SettingsChanged()
        {
            try
            {
                string settingsChangedMethod = "SettingsChanged";
                logger.LogInformation("SignalR {method}, match {MatchId}", settingsChangedMethod, MatchId);
                await connection.InvokeAsync(settingsChangedMethod, MatchId);
            }
            catch (Exception e)
            {
                throw new SignalRClientException("Error in SettingsChanged", this, e);
            }
        }

        /// <summary>
        /// Send Ping and wait for Pong
        /// </summary>
        public async Task<bool> PingIsAlive(bool acceptSelf, TimeSpan? waitTime)
        {
            Trace.WriteLine("SignalR PingIsAlive start, match " + MatchId + " user " + UserId);
            DateTime start = DateTime.Now;
            Task<bool>? waitTask = null;
            bool ok = false;
            // A null waitTime means an overall budget of 3 seconds.
            waitTime ??= TimeSpan.FromSeconds(3);
            // Each round starts a one-second listener, sends Ping and waits for that listener.
            // Rounds repeat until a Pong is accepted or the budget passes. Example: with 3 s and
            // no answer, rounds start at about 0, 1 and 2 s, so the call returns false after
            // roughly 3 s. A round that starts just before the deadline still runs for its full
            // second.
            while (start + waitTime > DateTime.Now && !ok)
            {
                if (waitTask == null)
                {
                    // The listener runs on the thread pool because the private overload blocks on
                    // a wait handle.
                    waitTask = Task.Run(() =>
                        this.PingIsAlive(TimeSpan.FromSeconds(1), acceptSelf));
                }
                await connection.InvokeAsync("Ping", MatchId);
                // The round's result is the listener's verdict; a timeout gives false and the loop
                // tries again if time remains.
                ok = await waitTask;
                Trace.WriteLine("elapsed match " + MatchId + " user " + UserId);

                waitTask = null;
            }
            Trace.WriteLine($"SignalR PingIsAlive complete, match {MatchId} user {UserId} result {ok}");
            return ok;
        }
         
        /// <summary>
        /// Wait for Pong
        /// </summary>
        private bool PingIsAlive(TimeSpan waitTime, bool acceptSelf)
        {
            bool result = false;
            using AutoResetEvent waitHandle = new AutoResetEvent(false);
            // Replaces any earlier OnPong. A Pong counts when acceptSelf is true or its sender
            // differs from UserId.
            OnPong = (pongSenderUserId) =>
            {
                if (acceptSelf || UserId != pongSenderUserId)
                {
                    Trace.WriteLine("PongOk");
                     result = true;
                    waitHandle.Set();
                }
            };
            // Blocks for up to waitTime. On timeout, result stays false.
            waitHandle.WaitOne(waitTime);
            // Cleared after the wait, so later Pongs do not reach this call's handle, which is
            // disposed when the method returns.
            OnPong = null;
            return result;
        }

        public void Dispose()
        {
            // Callbacks are cleared first, so handlers that fire later find null and only log.
            // DisposeAsync is started but not awaited.
            this.OnUndo = null;
            this.OnAddPoint = null;
            this.OnPong = null;
            this.OnSettingsChanged = null;
            _ = connection.DisposeAsync();
            GC.SuppressFinalize(this);
        }
    }
}
