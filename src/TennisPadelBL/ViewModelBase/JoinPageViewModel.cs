/*
 * Runs the joining side of a game. ShowScreen first tries to rejoin the match saved in local
 * storage. If that fails, it notifies the first stored pair's device and shows a QR payload with
 * this app's id while waiting to be started. As another path, JoinGameByCode sends a typed code
 * through the SignalR connection client for the inviting device to compare. The SignalR helper's
 * OnAfterGameJoined is set to the navigation callback, so a remote start leads to the same
 * navigation that a successful rejoin calls directly.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadelApi.Structures.Response;
using TennisPadel_ClientServerShared.SignalR;
using static TennisPadelBL.ILocalStorage;

namespace TennisPadelBL.ViewModelBase
{
    public class JoinPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation callback from the constructor; registered as OnAfterGameJoined and called
        /// directly after a rejoin.
        /// </summary>
        private Action onGameStarted;

        private string invitationCode;
        public string InvitationCode {
            get { return invitationCode; }
            set
            {
                if(invitationCode != value)
                {
                    invitationCode = value;
                    OnPropertyChanged(nameof(InvitationCode));
                }
            }
        }

        private bool busyGameStarting;
        public bool BusyGameStarting { 
            get { return busyGameStarting; }
            set
            {
                if(busyGameStarting != value)
                {
                    busyGameStarting = value;
                    OnPropertyChanged(nameof(BusyGameStarting));
                }
            } 
        }

        private bool busyQrLoading;
        public bool BusyQrLoading { 
            get { return busyQrLoading; } 
            set 
            {
                if(busyQrLoading != value)
                {
                    busyQrLoading = value;
                    OnPropertyChanged(nameof(BusyQrLoading));
                    // QrVisible is the inverse of this flag, so it is raised as well.
                    OnPropertyChanged(nameof(QrVisible));
                }
            } 
        }

        private bool notificationVisible;
        public bool NotificationVisible { 
            get { return notificationVisible; } 
            set
            {
                if(notificationVisible != value)
                {
                    notificationVisible = value;
                    OnPropertyChanged(nameof(NotificationVisible));
                }
            } 
        }

        /// <summary>
        /// True only while StatusText is exactly empty; any status message hides the join options.
        /// </summary>
        public bool JoinOptionsVisible => StatusText == "";

        private string qrText;

        public string QrText
        {
            get { return qrText; }
            set
            {
                if(qrText != value)
                {
                    qrText = value;
                    OnPropertyChanged(nameof(QrText));
                }
            }
        }

        public bool QrVisible => !busyQrLoading;



        public JoinPageViewModel(IAppInstance appInstance, Action<string[]> onPropertyChanged, bool delayedNotify, Action navigateToMain) : base(appInstance, onPropertyChanged, delayedNotify)
        {
            onGameStarted = navigateToMain;
            this.invitationCode = "";
            // Placeholder until JoinWithQr builds the real payload.
            this.qrText = "empty";
        }
        public void CancelJoinGame()
        {
            // Only clears the flag, which lets CanJoinGame pass again.
            BusyGameStarting = false;
        }

        public async Task ShowScreen()
        {
            InvitationCode = "";
            PersistStatusText = true;
            // Set before the rejoin attempt, so a start pushed by another device during that
            // attempt also navigates.
            AppInstanceDefault.SignalRHelperDefault.OnAfterGameJoined = onGameStarted;
            bool result;
            try
            {
                StatusText = "Yritetään liittyä edelliseen peliin...";
                // An exception while rejoining is logged and treated the same as having no saved
                // game.
                result = await TryRejoinGameSlave();
            }
            catch (Exception ex)
            {
                LoggerFactoryDefault.CreateLogger<JoinPageViewModel>().LogError(ex, "Error trying to rejoin game slave");
                result = false;
            }
            if (!result)
            {
                try
                {
                    await NotifyMasterDeviceStarted();
                    // Cleared before the waiting message is assigned.
                    PersistStatusText = false;
                    StatusText = "Odotetaan pelin aloitusta...";
                    // Called after notifying the paired device; if the notify throws, no QR
                    // payload is built and an error status is shown instead.
                    JoinWithQr();
                }
                catch (Exception ex)
                {
                    StatusText = "Virhe yhteyden muodostamisessa.";
                    LoggerFactoryDefault.CreateLogger<JoinPageViewModel>().LogError(ex, "Error in JoinWithQr");
                }
            }
            else
            {
                onGameStarted();
            }
            // SpecialVersion and SpecialVersionVisible come from the base class and are raised on
            // every screen show.
            OnPropertyChanged(nameof(SpecialVersion));
            OnPropertyChanged(nameof(SpecialVersionVisible));
            NotifyNow();
        }

        /// <summary>
        /// Needs a non-empty saved partition key and match id plus SignalRActive true, otherwise it
        /// clears the status and returns false. With them, Rules is rebuilt from the match id; a
        /// non-null result returns true even if reconnecting fails. A null result wipes the three
        /// saved settings so the next call returns false early.
        /// </summary>
        public async Task<bool> TryRejoinGameSlave()
        {
            StatusText = "Alustetaan...";
            string partitionKey = await LocalStorageDefault.GetString(StringSetting.LatestPartitionId);
            string matchId = await LocalStorageDefault.GetString(StringSetting.LatestMatchId);
            bool signalRActive = await LocalStorageDefault.GetBoolean(BooleanSetting.SignalRActive);
            if (String.IsNullOrEmpty(partitionKey) || String.IsNullOrEmpty(matchId) || signalRActive == false)
            {
                StatusText = "";
                BusyGameStarting = false;
                return false;
            }
            // The shared Rules is overwritten even when the result is null.
            AppInstanceDefault.Rules = await Rules.InitWithMatchId(matchId, AppInstanceDefault.GetStorageFunctions(partitionKey), LoggerFactoryDefault);
            if(AppInstanceDefault.Rules != null)
            {
                StatusText = "Yritetään liittyä aiempaan peliin...";
                var resultConnect = await AppInstanceDefault.SignalRHelperDefault.SignalRReJoinGame(matchId, 3);
                if (!resultConnect) {
                    StatusText = "Yhteys epäonnistui, peliä jatketaan ilman yhteyttä";
                    // Keeps the offline message on screen for 2000 ms before the caller navigates.
                    await Task.Delay(2000);
                }
                // Returns true whether or not the SignalR rejoin succeeded, so the game continues
                // locally.
                return true;
            }
            // Clears the saved match data that could not be restored.
            await LocalStorageDefault.SetString(StringSetting.LatestPartitionId, "");
            await LocalStorageDefault.SetString(StringSetting.LatestMatchId, "");
            await LocalStorageDefault.SetBoolean(BooleanSetting.SignalRActive, false);
            return false;
        }

        public async Task NotifyMasterDeviceStarted()
        {
            // Storage is opened with the partition from GetPlayerId; only the first stored pair is
            // notified, and nothing happens when there are none.
            var storageFunctions = AppInstanceDefault.GetStorageFunctions(RandomStringGenerator.Instance.GetPlayerId());
            var existingPairs = await storageFunctions.RetrievePairs();
            if (existingPairs != null && existingPairs.Count > 0)
            {
                RetrievePairs firstPair = existingPairs.First();
                await AppInstanceDefault.SignalRHelperDefault.NotifyStarted(firstPair.AppId);
                System.Diagnostics.Trace.WriteLine($"{AppInstanceDefault.AppId} pair {firstPair.AppId} partition {firstPair.PlayerId}");
            }
        }

        public void JoinWithQr()
        {
            BusyQrLoading = true;
            // For example, AppId "x1" gives "AppId:x1"; the busy flag is raised and cleared around
            // this synchronous step.
            QrText = "AppId:" + AppInstanceDefault.AppId;
            BusyQrLoading = false;
        }


        public async Task JoinGameByCode()
        {
            if (BusyGameStarting) {
                // Only logs; the code is still sent.
                LoggerFactoryDefault.CreateLogger<JoinPageViewModel>().LogWarning("Duplicate call to JoinGame");
            }
            // Reuses or creates the connection client through the helper before sending.
            ConnectClient client = await AppInstanceDefault.SignalRHelperDefault.GetOrInitConnectionClient();
            await client.SendCode(InvitationCode);
            StatusText = "Koodi lähetetty";
            // Clearing the code makes CanJoinGame false until a new one is typed.
            InvitationCode = "";
            NotifyNow();
        }

        public bool CanJoinGame()
        {
            // Accepts 4 to 7 characters: "abc" (3) and "abcdefgh" (8) fail, "abcd" passes, and
            // nothing passes while BusyGameStarting is set.
            return InvitationCode.Length > 3 && InvitationCode.Length < 8 && !BusyGameStarting;
        }
    }
}
