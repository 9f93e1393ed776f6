/*
 * Backs a settings screen whose pickers show display labels while local storage keeps raw values,
 * translating between the two through PlayerMappings and SideChangeMappings. ShowScreen reads the
 * stored values, builds both label dictionaries and picks the initial labels by writing the
 * backing fields directly, so loading does not write back through the PlayerOnLeft and
 * SideChangeRule setters. After that, each setter persists its new value as soon as it changes,
 * looking labels up in the dictionaries. MatchType, VibrateInUse and KeepScreenOn are assigned
 * from storage through their setters.
 */
using System.Collections.ObjectModel;
using TennisPadel_ClientServerShared;
using static TennisPadelBL.ILocalStorage;

namespace TennisPadelBL.ViewModelBase
{
    public class SettingsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Installed as the SignalR helper's OnAfterGameJoined callback in ShowScreen.
        /// </summary>
        private Action NavigateToMain;
        public SettingsPageViewModel(IAppInstance appInstance, Action<string[]> onPropertyChanged, Action navigateToMain, bool delayedNotify) :
            base(appInstance, onPropertyChanged, delayedNotify)
        {
            NavigateToMain = navigateToMain;
            playerOnLeft = "";
            sideChangeRule = "";
            players = new ObservableCollection<string>();
            sideChangeSelections = new ObservableCollection<string>();
            matchType = "";

            PlayerMappings = new Dictionary<string, string>();
            SideChangeMappings = new Dictionary<string, string>();

        }

        private string playerOnLeft;
        public string PlayerOnLeft
        {
            get { return playerOnLeft; }
            set
            {
                // Null is ignored; any other value must be a PlayerMappings key, or the lookup
                // throws KeyNotFoundException. The mapped raw value is stored, not the label, and
                // the write is started without being awaited.
                if (value != null && playerOnLeft != value)
                {
                    playerOnLeft = value;
                    OnPropertyChanged(nameof(PlayerOnLeft));
                    LocalStorageDefault.SetString(StringSetting.PlayerOnLeft, PlayerMappings[playerOnLeft]);
                }
            }
        }

        private string sideChangeRule;
        public string SideChangeRule
        {
            get { return sideChangeRule; }
            set
            {
                // Same label-to-value rule using SideChangeMappings; picking the normal label
                // stores the empty string.
                if (value != null && sideChangeRule != value)
                {
                    sideChangeRule = value;
                    OnPropertyChanged(nameof(SideChangeRule));
                    LocalStorageDefault.SetString(StringSetting.SideChange, SideChangeMappings[sideChangeRule]);
                }
            }
        }

        private ObservableCollection<string> players;

        public ObservableCollection<string> Players
        {
            get { return players; }
            set
            {
                if (players != value)
                {
                    players = value;
                    OnPropertyChanged(nameof(Players));
                }
            }
        }

        private ObservableCollection<string> sideChangeSelections;

        public ObservableCollection<string> SideChangeSelections
        {
            get { return sideChangeSelections; }
            set
            {
                if (sideChangeSelections != value)
                {
                    sideChangeSelections = value;
                    OnPropertyChanged(nameof(SideChangeSelections));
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
                    // The match type is stored as is, with no label mapping.
                    LocalStorageDefault.SetString(StringSetting.TennisOrPadel, matchType);
                }
            }
        }
        public List<string> MatchTypes = new List<string>()
        {
            Constants.TENNIS,
            Constants.PADEL
        };

        private bool vibrateInUseVisible;

        public bool VibrateInUseVisible
        {
            get { return vibrateInUseVisible; }
            set
            {
                if (vibrateInUseVisible != value)
                {
                    vibrateInUseVisible = value;
                    OnPropertyChanged(nameof(VibrateInUseVisible));
                }
            }
        }

        private bool vibrateInUse;
        public bool VibrateInUse
        {
            get { return vibrateInUse; }
            set
            {
                if (vibrateInUse != value)
                {
                    vibrateInUse = value;
                    OnPropertyChanged(nameof(VibrateInUse));
                    LocalStorageDefault.SetBoolean(BooleanSetting.VibrateInUse, vibrateInUse);
                }
            }
        }

        private bool keepScreenOn;
        public bool KeepScreenOn
        {
            get { return keepScreenOn; }
            set
            {
                // There is no equality check, so each assignment, including the one in ShowScreen,
                // writes to storage.
                keepScreenOn = value;
                OnPropertyChanged(nameof(KeepScreenOn));
                LocalStorageDefault.SetBoolean(BooleanSetting.KeepScreenOn, keepScreenOn);
            }
        }

        /// <summary>
        /// Maps each label to its stored value: the two server labels map to Constants.PLAYER1 and
        /// Constants.SERVER, and each player label maps to the plain name.
        /// </summary>
        private Dictionary<string, string> PlayerMappings;
        public Dictionary<string, string> SideChangeMappings { get; private set; }
        private async Task InitPlayerOnLeft(string onLeft, bool wearOs)
        {
            // The suffix is added to every label except on Wear OS, where labels are the bare
            // texts.
            const string screenLeft = " ruudulla vasemmalla";
            string server1 = "Aloittaja(t)";
            string server2 = "Syöttäjä(t)";

            if (!wearOs)
            {
                server1 += screenLeft;
                server2 += screenLeft;
            }

            PlayerMappings = new Dictionary<string, string>()
            {
                { server1, Constants.PLAYER1 },
                { server2, Constants.SERVER }
            };

            // The stored value picks the initial label by writing the field, which bypasses the
            // setter's storage write.
            if (onLeft == Constants.PLAYER1)
            {
                playerOnLeft = server1;
            }

            if (onLeft == Constants.SERVER)
            {
                playerOnLeft = server2;
            }

            List<string> players;
            // Names come from the loaded match's two teams when it has any, and otherwise from the
            // stored roster.
            if (AppInstanceDefault.Rules?.PlayerNames?.Count > 0)
            {
                players = new(AppInstanceDefault.Rules.PlayerNames[TennisPadel_ClientServerShared.Players.Player1].Names());
                players.AddRange(AppInstanceDefault.Rules.PlayerNames[TennisPadel_ClientServerShared.Players.Player2].Names());
            }
            else
            {
                players = await LocalStorageDefault.GetObject(ObjectSetting.Players, new List<string>());
            }
            players.Sort();
            foreach (var player in players)
            {
                string name = player ?? "";
                if (!wearOs)
                {
                    name += screenLeft;
                }
                // Dictionary.Add throws ArgumentException if the label already exists, for example
                // when a name is listed twice or equals a fixed label.
                PlayerMappings.Add(name, player);
                if (onLeft == player)
                {
                    playerOnLeft = name;
                }
            }

            // While playerOnLeft is still empty, the stored value itself becomes a label so the
            // picker can show it. A stored "X" that is missing from the names becomes "X" plus the
            // suffix, or "X" on Wear OS, mapping back to "X".
            if (playerOnLeft == "")
            {
                playerOnLeft = wearOs ? onLeft : onLeft + screenLeft;
                PlayerMappings.Add(playerOnLeft, onLeft);
            }

            Players = new(PlayerMappings.Keys);
            OnPropertyChanged(nameof(Players));
            OnPropertyChanged(nameof(PlayerOnLeft));
        }

        private void InitSideChange(string sideChange)
        {
            sideChangeRule = "";
            string noSideChange = "Ei puolenvaihtoja";
            string normalSideChange = "Normaalit puolenvaihdot";
            // The no-change label maps to NO_SIDECHANGE, the normal label to the empty string, and
            // the numeric labels to the strings "3" to "6".
            SideChangeMappings = new Dictionary<string, string>()
            {
                { noSideChange, Constants.NO_SIDECHANGE },
                { normalSideChange, "" }
            };

            for (int i = 3; i <= 6; i++)
            {
                string key = $"{i} pelin välein";
                SideChangeMappings.Add(key, i.ToString());
                // A stored "4" selects the label built for i = 4; the field is set directly, so no
                // storage write follows.
                if (sideChange == i.ToString())
                {
                    sideChangeRule = key;
                }
            }

            // With no numeric match, for example a stored empty string, the normal label is
            // selected.
            if (sideChangeRule == "")
            {
                sideChangeRule = normalSideChange;
            }

            SideChangeSelections = new(SideChangeMappings.Keys);
            OnPropertyChanged(nameof(SideChangeSelections));
            OnPropertyChanged(nameof(SideChangeRule));
        }

        public async Task ShowScreen(bool wearOs)
        {
            string onLeft = await LocalStorageDefault.GetString(StringSetting.PlayerOnLeft);
            // Player labels are built before the side-change labels, and each Init writes its
            // backing field and raises its own change notifications.
            await InitPlayerOnLeft(onLeft, wearOs);
            string sideChange = await LocalStorageDefault.GetString(StringSetting.SideChange);
            InitSideChange(sideChange);
            // These three go through their setters, so a loaded value that differs from the field
            // is written back to storage; KeepScreenOn is written even when unchanged.
            MatchType = await LocalStorageDefault.GetString(StringSetting.TennisOrPadel);
            VibrateInUse = await LocalStorageDefault.GetBoolean(BooleanSetting.VibrateInUse);
            KeepScreenOn = await LocalStorageDefault.GetBoolean(BooleanSetting.KeepScreenOn);
            // While settings are open, a completed SignalR join also navigates to the main screen.
            AppInstanceDefault.SignalRHelperDefault.OnAfterGameJoined = NavigateToMain;
        }
    }
}
