/*
 * Manages the paired devices stored under this device's partition key: listing, deleting, renaming
 * and adding them. ShowScreen resolves storageFunctions from the saved partition key, loads the
 * pairs, sorts them by name and rebuilds PairedPlayers. Each change writes through
 * storageFunctions and then calls ShowScreen again, so the list is reloaded from storage. Adding
 * relies on a random invitation code: when another device sends a matching code over SignalR,
 * OnCodeReceived fills AddAppId. AddPair then stores that id under this player and, while a match
 * is running, restarts pairing for all of that match's stored pairs. RenameActive and AddActive
 * switch the rename and add panels.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadelApi.Structures.Response;
using TennisPadelBL.Model;
using TennisPadel_ClientServerShared.SignalR;
using static TennisPadel_ClientServerShared.RandomStringGenerator;

namespace TennisPadelBL.ViewModelBase
{
    public class PairManagementViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation callback from the constructor, registered as OnAfterGameJoined in ShowScreen.
        /// </summary>
        private Action onApproveingStarted;

        /// <summary>
        /// Null until ShowScreen resolves it; the delete, rename, add and rename-activation methods
        /// return early while it is null.
        /// </summary>
        private IStorageFunctions? storageFunctions;

        /// <summary>
        /// Replaced as a whole by ShowScreen and never edited in place.
        /// </summary>
        public List<PairedPlayer> PairedPlayers { get; set; }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                if(errorMessage != value)
                {
                    errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }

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
                }
            }
        }

        private bool renameActive;
        public bool RenameActive
        {
            get { return renameActive; }
            set
            {
                if(renameActive != value)
                {
                    renameActive = value;
                    OnPropertyChanged(nameof(RenameActive));
                }
            }
        }

        /// <summary>
        /// Fills the translated template with the first selected player's name, or an empty string
        /// when nothing is selected; ActivateRenameForSelected raises it because it depends on the
        /// selection.
        /// </summary>
        public string OldPairDescription => string.Format(GetTranslation("TP_RenameXPair"), SelectedPlayers.FirstOrDefault()?.Name ?? "");

        private string renamePairName;
        public string RenamePairName
        {
            get { return renamePairName; }
            set
            {
                if(renamePairName != value)
                {
                    renamePairName = value;
                    OnPropertyChanged(nameof(RenamePairName));
                }
            }
        }

        private bool addActive;
        public bool AddActive
        {
            get { return addActive; }
            set
            {
                if(addActive != value)
                {
                    addActive = value;
                    OnPropertyChanged(nameof(AddActive));
                }
            }
        }

        private string addPairName;
        public string AddPairName
        {
            get { return addPairName; }
            set
            {
                if(addPairName != value)
                {
                    addPairName = value;
                    OnPropertyChanged(nameof(AddPairName));
                }
            }
        }

        private string addAppId;
        public string AddAppId
        {
            get { return addAppId; }
            set
            {
                if(addAppId != value)
                {
                    addAppId = value;
                    OnPropertyChanged(nameof(AddAppId));
                    // Both derived flags read AddAppId, so they are raised with it.
                    OnPropertyChanged(nameof(AddAppIdNotSet));
                    OnPropertyChanged(nameof(AddAppIdSet));
                }
            }
        }
        private string invitationCode;
        public string InvitationCode
        {
            get { return invitationCode; }
            set
            {
                if (invitationCode != value)
                {
                    invitationCode = value;
                    OnPropertyChanged(nameof(InvitationCode));
                    // Raises Busy as well as the code, though Busy's value does not change here.
                    OnPropertyChanged(nameof(Busy));
                }
            }
        }


        /// <summary>
        /// Whitespace counts as unset; e.g. " " makes AddAppIdNotSet true and AddAppIdSet false.
        /// </summary>
        public bool AddAppIdNotSet => String.IsNullOrWhiteSpace(AddAppId);
        public bool AddAppIdSet => !String.IsNullOrWhiteSpace(AddAppId);

        public List<string> CodeOptions { get; set; }

        private string selectedCodeOption;
        public string SelectedCodeOption
        {
            get { return selectedCodeOption; }
            set
            {
                if (selectedCodeOption != value)
                {
                    selectedCodeOption = value;
                    OnPropertyChanged(nameof(SelectedCodeOption));

                    // The second, third and fourth CodeOptions entries select a narrower character
                    // set; anything else keeps All.
                    var option = RandomStringGenerator.CodeOptions.All;
                    if (selectedCodeOption == "Isoja kirjaimia")
                        option = RandomStringGenerator.CodeOptions.UpperCaseLetters;
                    else if (selectedCodeOption == "Pieniä kirjaimia")
                        option = RandomStringGenerator.CodeOptions.LowerCaseLetters;
                    else if (selectedCodeOption == "Numeroita")
                        option = RandomStringGenerator.CodeOptions.Numbers;

                    // The new code replaces the old one at once, so a code sent for the previous
                    // value no longer matches in OnCodeReceived.
                    InvitationCode = RandomStringGenerator.Instance.GetRandomCode(option);
                }
            }
        }

        public PairManagementViewModel(IAppInstance appInstance, Action<string[]> onPropertyChanged, Action navigateToMain, bool delayedNotify) : base(appInstance, onPropertyChanged, delayedNotify)
        {
            onApproveingStarted = navigateToMain;
            PairedPlayers = new List<PairedPlayer>();
            errorMessage = "";
            renamePairName = "";
            addPairName = "";
            addAppId = "";
            // A code is generated at construction, so one already exists when ShowScreen registers
            // OnCodeReceived.
            invitationCode = RandomStringGenerator.Instance.GetRandomCode(RandomStringGenerator.CodeOptions.All);
            this.CodeOptions = ["Kaikki", "Isoja kirjaimia", "Pieniä kirjaimia", "Numeroita"];
            selectedCodeOption = CodeOptions[0];
        }


        /// <summary>
        /// Asks the logger factory for a logger on every access instead of caching one.
        /// </summary>
        private ILogger<PairManagementViewModel> Logger => LoggerFactoryDefault.CreateLogger<PairManagementViewModel>();

        public async Task ShowScreen()
        {
            Busy = true;
            ErrorMessage = string.Empty;
            AddActive = false;
            // Clears errors and closes both panels on every call, including the reload after each
            // change.
            RenameActive = false;

            AppInstanceDefault.SignalRHelperDefault.OnAfterGameJoined = onApproveingStarted;
            // Codes are only handled once the screen has been shown, since this registration
            // happens here.
            AppInstanceDefault.SignalRHelperDefault.OnCodeReceived = OnCodeReceived;
            try
            {
                var partitionKey = await AppInstanceDefault.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PartitionKey);
                storageFunctions = AppInstanceDefault.GetStorageFunctions(partitionKey);
                // Storage is reopened on each call, so later writes use the partition key read
                // most recently.
                List<RetrievePairs>? allPairs = await storageFunctions.RetrievePairs();
                if (allPairs != null)
                {
                    // Sorted by PairName; Convert receives a callback that raises SelectedPlayers.
                    // When no list comes back, the previous PairedPlayers is kept.
                    PairedPlayers = new List<PairedPlayer>(PairedPlayer.Convert(allPairs.OrderBy(p => p.PairName),  () => { OnPropertyChanged(nameof(SelectedPlayers)); }));

                }
                // Raised even when the list did not change, so bindings always re-read after a
                // load.
                OnPropertyChanged(nameof(PairedPlayers));
                OnPropertyChanged(nameof(SelectedPlayers));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading pairs");
                // The error text comes from the translation key; the previous list stays in place.
                ErrorMessage = GetTranslation("TP_ConnectionErrorMessage");
            }
            Busy = false;
        }

        private async Task OnCodeReceived(string code, string requestedUserId)
        {
            // A match only fills AddAppId, enabling CanAddPair; nothing is stored until AddPair.
            if (RandomStringGenerator.Instance.CompareCode(code, invitationCode))
            {
                AddAppId = requestedUserId;
                StatusText = "Koodi vastaanotettu";
            }
        }

        /// <summary>
        /// Rebuilt on every access by filtering on each item's Selected flag.
        /// </summary>
        public List<PairedPlayer> SelectedPlayers => PairedPlayers.Where(p => p.Selected).ToList();

        public async void DeleteSelected()
        {
            if (storageFunctions == null)
                return;

            Busy = true;

            try
            {
                // Deletes one pair at a time; an exception stops the loop, and pairs already
                // deleted stay deleted.
                foreach (var item in SelectedPlayers)
                {
                    await storageFunctions.DeletePair(item.PlayerId, item.AppId);
                }
                // Reloads so the list shows what storage now holds.
                await ShowScreen();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error deleting pairs");
                ErrorMessage = GetTranslation("TP_ConnectionErrorMessage");
            }
            Busy = false;
        }

        public void ActivateRenameForSelected()
        {
            // Rename needs exactly one selected pair.
            if (storageFunctions == null || SelectedPlayers.Count != 1)
                return;

            RenameActive = true;
            RenamePairName = "";
            OnPropertyChanged(nameof(OldPairDescription));
        }

        public void DeactivateRenameForSelected()
        {
            RenameActive = false;
        }

        public bool CanRenamePair()
        {
            // Requires a non-empty name that differs from the current one; e.g. current "Home" and
            // input "Home" gives false.
            return RenamePairName.Length > 0 && RenamePairName != SelectedPlayers[0].Name;
        }

        public async void RenamePair()
        {
            if (storageFunctions == null || SelectedPlayers.Count != 1)
                return;

            Busy = true;
            try
            {
                // Upserting with the selected entry's own player id and app id changes only that
                // entry's name.
                await storageFunctions.UpsertPair(SelectedPlayers[0].PlayerId, RenamePairName, SelectedPlayers[0].AppId);
                RenameActive = false;
                await ShowScreen();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error renaming pair");
                ErrorMessage = GetTranslation("TP_ConnectionErrorMessage");
            }
            Busy = false;
        }

        public void ActivateAdd()
        {
            if (storageFunctions == null && SelectedPlayers.Count != 1)
                return;

            // Opens the add panel empty; AddAppId is filled later by OnCodeReceived.
            AddActive = true;
            AddPairName = "";
            AddAppId = "";
        }

        public void DeactivateAdd()
        {
            AddActive = false;
        }

        public bool CanAddPair()
        {
            // All four must hold: a non-empty name, an app id not already in the list, not this
            // device's own AppId, and a format accepted by IsValidAppId; e.g. receiving this
            // device's own id fails.
            return AddPairName.Length > 0 && !PairedPlayers.Where(p => p.AppId == AddAppId).Any() && AddAppId != AppInstanceDefault.AppId && RandomStringGenerator.Instance.IsValidAppId(AddAppId);
        }

        public void AddAppIdReset()
        {
            // Clears the received id, which turns AddAppIdSet back to false.
            AddAppId = "";
        }

        public async void AddPair()
        {
            if(storageFunctions == null || !RandomStringGenerator.Instance.IsValidAppId(AddAppId))
                return;

            Busy = true;
            try
            {
                // The new pair is stored under the player id of the storage opened in ShowScreen.
                await storageFunctions.UpsertPair(storageFunctions.PlayerId, AddPairName, AddAppId);
                AddActive = false;
                // Only while a match is running: all pairs from the match's storage are passed to
                // StartPairs with its match id and player id.
                if (AppInstanceDefault.Rules != null)
                {
                    var existingPairs = await AppInstanceDefault.Rules.StorageFunctions.RetrievePairs();
                    if (existingPairs != null && existingPairs.Count > 0)
                    {
                        await AppInstanceDefault.SignalRHelperDefault.StartPairs(existingPairs, AppInstanceDefault.Rules.MatchId, AppInstanceDefault.Rules.StorageFunctions.PlayerId);
                    }
                }
                // Reloads so the new pair appears, sorted with the others.
                await ShowScreen();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error renaming pair");
                ErrorMessage = GetTranslation("TP_ConnectionErrorMessage");
            }
            Busy = false;
        }
    }
}
