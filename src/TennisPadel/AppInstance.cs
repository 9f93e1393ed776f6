/*
 * Holds the app-wide services behind IAppInstance: local storage, translation, logging, SignalR
 * and per-partition API storage clients. The single shared instance is created by
 * OnAppIdInitialized. GetInstance polls every 100 ms until that instance exists and then returns
 * it. LoggerFactoryDefault must be assigned before GetStorageFunctions is called.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TennisPadel_ClientServerShared;
using TennisPadelBL;
using TennisPadelBL.SignalR;
using TennisPadelBL.Storage;

namespace TennisPadel
{
    public partial class AppInstance : IAppInstance
    {
        public static bool IsScreenRound = false;

        /// <summary>
        /// Null until OnAppIdInitialized runs; GetInstance keeps waiting while it is null.
        /// </summary>
        private static IAppInstance? instance = null;

        private AppInstance(string appId, string appInstanceName)
        {
            AppId = appId;
            AppInstanceName = appInstanceName;
            LocalStorageDefault = new LocalStorage(SecureStorage.Default.GetAsync, SecureStorage.Default.SetAsync, RemoveStorageItem);
            GetTranslationDefault = UIHelper.GetTranslation;
            SignalRHelperDefault = new SignalRHelper(this);
        }

        public Rules Rules { get; set; }
        #region Azure Appservice
        public IStorageFunctions GetStorageFunctions(string partitionKey)
        {
            // LoggerFactoryDefault starts out null, so this throws ArgumentNullException until a
            // caller assigns it.
            ArgumentNullException.ThrowIfNull(LoggerFactoryDefault, nameof(LoggerFactoryDefault));  
            return new StorageFunctions(LocalStorage.API_URL, partitionKey, AppId, LoggerFactoryDefault);
        }

        public IStorageFunctions GetPairingStorageFunctions()
        {
            // Each call generates a fresh player id to use as the partition key, and the client
            // logs nothing.
            return new StorageFunctions(LocalStorage.API_URL, RandomStringGenerator.Instance.GetPlayerId(), AppId, new NullLoggerFactory());
        }

        #endregion

        public Func<string,string> GetTranslationDefault { get; set; } = default!;

        public ILoggerFactory LoggerFactoryDefault { get; set; } = default!;

        public ILocalStorage LocalStorageDefault { get; private set; } = default!;

        public string AppId { get; private set; } = default!;

        public SignalRHelper SignalRHelperDefault { get; set; } = default!;

        public string SignalRConnectionClientUrl => LocalStorage.SIGNALR_CONNECT_URL;

        public string SignalRMatchClientUrl => LocalStorage.SIGNALR_MATCH_URL;

        public string AppInstanceName { get; private set; } = default!;

        public static async Task<IAppInstance> GetInstance()
        {
            // Checks every 100 ms; ConfigureAwait(false) lets the loop continue without returning
            // to the caller's synchronization context.
            while (instance == null)
            {
                await Task.Run(()=> { Thread.Sleep(100); }).ConfigureAwait(false);
            }
            return instance;
        }

        private Task RemoveStorageItem(string item)
        {
            SecureStorage.Default.Remove(item);
            return Task.CompletedTask;
        }

        public static void OnAppIdInitialized(string appId, string appInstanceName)
        {
            Trace.Write("AppId Initialized " + appId);            
            // A second call replaces the earlier instance; callers that already received one keep
            // the old object.
            instance = new AppInstance(appId, appInstanceName);
        }
    }
}
