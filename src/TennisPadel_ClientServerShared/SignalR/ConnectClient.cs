/*
 * Connects a device to the pairing hub. Start builds the connection with the app ID in a request
 * header, registers handlers for SendCode, SendMatchInfo and NotifyStarted, then starts the
 * connection and sets Listening. Incoming messages go to the matching delegate property only when
 * Listening is true and a delegate is set. The Send and Notify methods call hub methods of the
 * same names. Every hub failure is wrapped in SignalRClientException, which carries this client's
 * endpoint and user ID.
 */
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using TennisPadelApi.Structures.Response;
using TennisPadelBL;

namespace TennisPadel_ClientServerShared.SignalR
{
    /// <summary>
    /// Enpoint and User read from the client given at construction; they return "" when that client
    /// or its value is null.
    /// </summary>
    public class SignalRClientException : Exception
    {
        public SignalRClientException(string message, IClientBase client, Exception innerException) : base(message, innerException)
        {
            this.client = client;
        }

        private IClientBase client = null;

        public string Enpoint
        {
            get { return client?.Endpoint ?? ""; }
        }

        public string User
        {
            get { return client?.UserId ?? ""; }
        }
    }

    public class ConnectClient : IClientBase, IDisposable
    {
        private readonly HubConnection connection;

        public delegate Task CodeReceived(string code, string requestedUser);
        public delegate Task MatchInfoReceived(string matchId, string partitionKey);
        public delegate Task NotifyStartedReceived(string requestedUser);

        /// <summary>
        /// These flags are static, so they are shared by all instances. While one SendCode or
        /// SendMatchInfo message is being handled, another of the same kind is logged and dropped,
        /// not queued.
        /// </summary>
        private static bool codeLocked = false;
        private static bool sendMatchLocked = false;

        public bool Listening { get; set; }

        public ILogger<ConnectClient> Logger { get; set; }
        public string Endpoint { get; private set; }
        public string UserId { get; private set; }

        /// <summary>
        /// The constructor only builds the connection; it does not start it. Creation goes through
        /// Start so handlers are registered before StartAsync runs.
        /// </summary>
        private ConnectClient(string signalRUrl, string appId)
        {
            Endpoint = signalRUrl;
            UserId = appId;

            connection = new HubConnectionBuilder()
                .WithUrl(signalRUrl, options =>
                {
                    options.Headers.Add("X-NameSignalR", appId);
                })
                .WithAutomaticReconnect()
                .Build();
        }

        /// <summary>
        /// A blank appId is rejected before any connection is built. A failure to start reaches the
        /// caller as SignalRClientException.
        /// </summary>
        public static async Task<ConnectClient> Start(string signalRUrl, string appId)
        {
            if (string.IsNullOrWhiteSpace(appId)) { throw new ArgumentException("appId is empty or null"); }
            var signalRClient = new ConnectClient(signalRUrl, appId);
            await signalRClient.StartInternal();
            return signalRClient;
        }

        /// <summary>
        /// The handler lambdas read these properties when each message arrives, so delegates set
        /// after Start still receive messages.
        /// </summary>
        public CodeReceived OnCodeReceived { get; set; }
        public MatchInfoReceived OnMatchInfoReceived { get; set; }
        public NotifyStartedReceived OnNotifyStartedReceived { get; set; }

        private async Task StartInternal()
        {
            var sendCodeMethod = "SendCode";
            connection.On<string, string>(sendCodeMethod, async (string code, string requestedUserId) =>
            {
                if (codeLocked) { Logger?.LogWarning("Duplicate call {sendCodeMethod}", sendCodeMethod); return; }
                try
                {
                    codeLocked = true;
                    Logger?.LogInformation("SignalR {sendCodeMethod} received, {requestedUserId}", sendCodeMethod, requestedUserId);
                    if (Listening && OnCodeReceived != null) { await OnCodeReceived.Invoke(code, requestedUserId); }
                }
                catch (Exception exc) { Logger?.LogError(exc, "Exception handling code");
                }
                finally { codeLocked = false; }
            });

            var sendMatchInfoMethod = "SendMatchInfo";
            connection.On<string, string>(sendMatchInfoMethod, async (string matchId, string partitionKey) =>
            {
                if (sendMatchLocked) { Logger?.LogWarning("Duplicate call {sendMatchInfoMethod}", sendMatchInfoMethod); return; }
                try
                {
                    sendMatchLocked = true;
                    Logger?.LogInformation("SignalR {sendMatchInfoMethod} received, {matchId} {partitionKey}", sendMatchInfoMethod, matchId, partitionKey);
                    if (Listening && OnMatchInfoReceived != null) { await OnMatchInfoReceived.Invoke(matchId, partitionKey); }
                }
                catch (Exception exc) { Logger?.LogError(exc, "Exception handling sendMatchInfo"); }
                finally { sendMatchLocked = false; }
            });

            var notifyStartedMethod = "NotifyStarted";
            // Unlike the other two messages, NotifyStarted has no duplicate guard.
            connection.On<string>(notifyStartedMethod, async (string requestedUserId) =>
            {
                Logger?.LogInformation("SignalR {notifyStartedMethod} received, {requestedUserId}", notifyStartedMethod, requestedUserId);
                if (Listening && OnNotifyStartedReceived != null) { await OnNotifyStartedReceived.Invoke(requestedUserId); }
            });

            try
            {
                Logger?.LogInformation("Start SignalR {UserId} {Endpoint}", UserId, Endpoint);
                await connection.StartAsync();
                // Listening becomes true only after StartAsync succeeds. A caller can set it to
                // false to have incoming messages logged but not forwarded.
                Listening = true;
            }
            catch (Exception exc)
            {
                throw new SignalRClientException("Error starting SignalR client", this, exc);
            }
        }

        public async Task SendMatchInfo(string requestedUserId, string matchId, string partitionKey)
        {
            var method = "SendMatchInfo";
            try
            {
                Logger?.LogInformation("SignalR {method}, match {matchId}", method, matchId);
                // Arguments go to the hub in this order: requestedUserId, matchId, partitionKey.
                await connection.InvokeAsync(method, requestedUserId, matchId, partitionKey);
            }
            catch (Exception exc) { throw new SignalRClientException("Error in " + method, this, exc); }
        }

        public async Task SendCode(string code)
        {
            var method = "SendCode";
            try
            {
                Logger?.LogInformation("SignalR {method}", method);
                await connection.InvokeAsync(method, code);
            }
            catch (Exception exc) { throw new SignalRClientException("Error in " + method, this, exc); }
        }

        public async Task NotifyStarted(string masterAppId)
        {
            var method = "NotifyStarted";
            try
            {
                Logger?.LogInformation("SignalR {method}, masterAppId {masterAppId}", method, masterAppId);
                await connection.InvokeAsync(method, masterAppId);
            }
            catch (Exception exc) { throw new SignalRClientException("Error in " + method, this, exc); }
        }

        public void Close()
        {
            // StopAsync is not awaited, so Close returns before the connection stops and any error
            // from stopping goes unobserved.
            connection?.StopAsync();
        }

        /// <summary>
        /// This clears the delegates so no more messages are forwarded, and stops and disposes the
        /// connection without waiting for it.
        /// </summary>
        public void Dispose()
        {
            OnCodeReceived = null;
            OnMatchInfoReceived = null;
            OnNotifyStartedReceived = null;
            _ = connection?.DisposeAsync();
            GC.SuppressFinalize(this);
        }
    }
}
