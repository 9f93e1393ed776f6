/*
 * Contract for one running app instance. It gathers the match rules, app identity, logging, local
 * settings store, translation lookup, SignalR helper and SignalR endpoint URLs, and it hands out
 * storage access scoped to a partition key.
 */
using TennisPadelBL.SignalR;
using TennisPadel_ClientServerShared;

namespace TennisPadelBL
{
    public interface IAppInstance
    { 
        string AppInstanceName { get; }
        Rules Rules { get; set; }
        string AppId { get; }
        IStorageFunctions GetStorageFunctions(string partitionKey);
        Func<string, string> GetTranslationDefault { get; }
        Microsoft.Extensions.Logging.ILoggerFactory LoggerFactoryDefault { get; set; }
        ILocalStorage LocalStorageDefault { get; }
        SignalRHelper SignalRHelperDefault { get; set; }
        string SignalRConnectionClientUrl { get; } 
        string SignalRMatchClientUrl { get; }
    }
}
