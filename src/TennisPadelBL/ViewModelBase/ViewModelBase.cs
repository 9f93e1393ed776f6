/*
 * Shared base for view models. It holds the app instance, logger factory and local storage, and
 * routes property-change notifications either straight to the callback or into a set that
 * NotifyNow flushes. It also manages a status text that clears itself two seconds after each
 * change. The constructor registers a handler that logs SignalR failures and shows a status
 * message.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared.SignalR;

namespace TennisPadelBL.ViewModelBase
{
    public class ViewModelBase
    {
        private readonly Action<string[]> onPropertyChanged;
        private readonly bool delayedNotify;
        private readonly HashSet<string> changedFields = new HashSet<string>();

        /// <summary>
        /// Throws ArgumentNullException if the logger factory, local storage or translation
        /// delegate is missing. The SignalR helper is optional and gets the error handler only when
        /// present.
        /// </summary>
        public ViewModelBase(IAppInstance appInstance, Action<string[]> onPropertyChanged, bool delayedNotify)
        {
            ArgumentNullException.ThrowIfNull(appInstance.LoggerFactoryDefault);
            ArgumentNullException.ThrowIfNull(appInstance.LocalStorageDefault);
            ArgumentNullException.ThrowIfNull(appInstance.GetTranslationDefault);

            AppInstanceDefault = appInstance;

            LoggerFactoryDefault = appInstance.LoggerFactoryDefault;

            this.onPropertyChanged = onPropertyChanged;
            this.delayedNotify = delayedNotify;

            if (appInstance.SignalRHelperDefault != null)
            {
                appInstance.SignalRHelperDefault.OnSignalRException = OnSignalRException;
            }
        }

        protected ILoggerFactory LoggerFactoryDefault { get; private set; }

        protected ILocalStorage LocalStorageDefault => AppInstanceDefault.LocalStorageDefault;

        protected IAppInstance AppInstanceDefault { get; private set; }

        public bool SpecialVersionVisible => false;
        public string SpecialVersion => "";

        protected bool PersistStatusText { get; set; }
        public bool StatusTextVisible { get; set; }

        private void OnSignalRException(SignalRClientException exception)
        {
            LoggerFactoryDefault.CreateLogger<ViewModelBase>()
                .LogError(exception, "SignalR Failed");
            StatusText = "SignalR virhe";
        }

        /// <summary>
        /// One-shot timer that clears StatusText. It is replaced on each change, so the 2000 ms
        /// delay counts from the latest text.
        /// </summary>
        private Timer? statusTextClearTimer;

        private string statusText = "";
        public string StatusText
        {
            get => statusText;
            set
            {
                if (statusText != value)
                {
                    statusText = value;
                    StatusTextVisible = statusText != "";
                    OnPropertyChanged(nameof(StatusText));
                    OnPropertyChanged(nameof(StatusTextVisible));
                    // With PersistStatusText set, the text stays until it is changed again.
                    // Otherwise the previous timer is disposed and a new one clears the text after
                    // 2000 ms. The timer callback runs on a thread-pool thread, so the
                    // notifications it causes may come from there.
                    if (!PersistStatusText)
                    {
                        statusTextClearTimer?.Dispose();
                        statusTextClearTimer = new Timer((state) => 
                        {
                            StatusText = "";
                        }, null, 2000, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Sends every property name collected since the last flush in one callback call, then
        /// empties the set. Duplicates collapse: changing LeftPoints three times before a flush
        /// reports it once. The lock matches the one in OnPropertyChanged, since timer callbacks
        /// can add names from another thread.
        /// </summary>
        public void NotifyNow()
        {
            lock (changedFields)
            {
                if (changedFields.Count > 0)
                {
                    var list = new string[changedFields.Count];
                    int i = 0;
                    foreach (var item in changedFields)
                    {
                        list[i] = item;
                        i++;
                    }
                    onPropertyChanged(list);

                }
                changedFields.Clear();
            }
        }

        /// <summary>
        /// With delayedNotify the name only joins changedFields until NotifyNow runs; otherwise the
        /// callback gets a one-element array at once.
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            if (delayedNotify)
            {
                lock (changedFields)
                {
                    changedFields.Add(property);
                }
            }
            else
            {
                onPropertyChanged(new string[] { property });
            }
        }

        protected string GetTranslation(string key)
        {
            return AppInstanceDefault.GetTranslationDefault(key);
        }
    }
}
