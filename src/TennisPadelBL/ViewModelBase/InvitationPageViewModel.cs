/*
 * Drives the page that shows a random invitation code, plus a QR payload built from it, and
 * approves a joining device whose sent code matches. ShowScreen must run first. It hands the
 * shared SignalR helper the navigation callback as OnAfterGameJoined and, when
 * AppInstanceDefault.Rules is set, generates a code and registers OnCodeReceived. It then ends the
 * loading phase. A matching incoming code leads to SendApproval, which asks the helper to start
 * the game for the sender and navigates on success. Picking another code option regenerates the
 * code at once.
 */
using Microsoft.Extensions.Logging;
using TennisPadel_ClientServerShared;
using TennisPadel_ClientServerShared.SignalR;
using TennisPadelApi.Structures.Response;
using static TennisPadel_ClientServerShared.RandomStringGenerator;

namespace TennisPadelBL.ViewModelBase
{
    public class InvitationPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Navigation callback from the constructor, called after a successful approval and also
        /// handed to the SignalR helper as OnAfterGameJoined.
        /// </summary>
        private Action onApproveingStarted;

        private ILogger logger;
        /// <summary>
        /// Created on first access from the shared logger factory and cached in the field.
        /// </summary>
        public ILogger Logger => logger ?? (logger = LoggerFactoryDefault.CreateLogger<InvitationPageViewModel>());


        /// <summary>
        /// Copy of AppInstanceDefault.Rules taken in ShowScreen and Refresh; Refresh only checks it
        /// for null.
        /// </summary>
        private Rules rules;


        private string invitationCode;
        public string InvitationCode {
            get { return invitationCode; }
            set
            {
                if(invitationCode != value)
                {
                    invitationCode = value;
                    OnPropertyChanged(nameof(InvitationCode));
                    OnPropertyChanged(nameof(Busy));
                    // QrText is derived from the code, so its change is raised too.
                    OnPropertyChanged(nameof(QrText));
                }
            }
        }

        /// <summary>
        /// For example, code "ab12" gives "Code:ab12"; an empty code gives just the prefix.
        /// </summary>
        public string QrText => "Code:" + InvitationCode;

        private bool pageLoading;
        public bool PageLoading { 
            get { return pageLoading; } 
            set 
            { 
                if(pageLoading != value)
                {
                    pageLoading = value;
                    OnPropertyChanged(nameof(PageLoading));
                    // GameStarted and GameNotStarted both read PageLoading, so both are re-raised
                    // here.
                    OnPropertyChanged(nameof(GameStarted));
                    OnPropertyChanged(nameof(GameNotStarted));
                }
            } 
        }

        private bool busy;
        public bool Busy {
            get { return busy; }
            set
            {
                if(busy != value)
                {
                    busy = value;
                    OnPropertyChanged(nameof(Busy));
                }
            }
        }

        private bool gameStarted;
        public bool GameStarted {
            // Stays false while the page is loading; e.g. gameStarted true with PageLoading true
            // yields false, so neither state shows before ShowScreen ends.
            get { return gameStarted && !PageLoading; }
            set
            {
                if(gameStarted != value)
                {
                    gameStarted = value;
                    OnPropertyChanged(nameof(GameStarted));
                    OnPropertyChanged(nameof(GameNotStarted));
                }
            }
        }
        /// <summary>
        /// Reads the field directly, so it is the negation of the stored flag, also masked by
        /// PageLoading.
        /// </summary>
        public bool GameNotStarted => !gameStarted && !PageLoading;

        public List<string> CodeOptions { get; set; }

        private string selectedCodeOption;
        public string SelectedCodeOption
        {
            get { return selectedCodeOption; }
            set
            {
                if(selectedCodeOption != value)
                {
                    selectedCodeOption = value;
                    OnPropertyChanged(nameof(SelectedCodeOption));

                    // Matches the choice against the second, third and fourth CodeOptions entries;
                    // the first entry or any other text keeps All.
                    var option = RandomStringGenerator.CodeOptions.All;
                    if (selectedCodeOption == "Isoja kirjaimia")
                        option = RandomStringGenerator.CodeOptions.UpperCaseLetters;
                    else if (selectedCodeOption == "Pieniä kirjaimia")
                        option = RandomStringGenerator.CodeOptions.LowerCaseLetters;
                    else if (selectedCodeOption == "Numeroita")
                        option = RandomStringGenerator.CodeOptions.Numbers;

                    // A new code replaces the old one immediately, so a code sent for the previous
                    // value no longer matches in OnCodeReceived.
                    InvitationCode = RandomStringGenerator.Instance.GetRandomCode(option);
                }
            }
        }



        public InvitationPageViewModel(IAppInstance appInstance, Action<string[]> onPropertyChanged, bool delayedNotify, Action navigateToMain) : base(appInstance, onPropertyChanged, delayedNotify)
        {
            onApproveingStarted = navigateToMain;
            // Fields are set directly so no change notifications fire during construction; the
            // code stays empty until ShowScreen.
            invitationCode = "";
            // Starting in the loading state keeps GameStarted and GameNotStarted both false until
            // ShowScreen finishes.
            this.pageLoading = true;
            this.CodeOptions = ["Kaikki", "Isoja kirjaimia", "Pieniä kirjaimia", "Numeroita"];
            selectedCodeOption = CodeOptions[0];
        }

        public void ShowScreen()
        {
            Busy = true;
            // Registered even when Rules is null.
            AppInstanceDefault.SignalRHelperDefault.OnAfterGameJoined = onApproveingStarted;
            if (AppInstanceDefault.Rules != null) { 
                try
                {
                    rules = AppInstanceDefault.Rules;
                    InvitationCode = RandomStringGenerator.Instance.GetRandomCode(RandomStringGenerator.CodeOptions.All);
                    // Registered only after a code exists; when Rules is null this page handles no
                    // incoming codes.
                    AppInstanceDefault.SignalRHelperDefault.OnCodeReceived = OnCodeReceived;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error getting invitation code");
                    StatusText = "Virhe ladattaessa koodia";
                    // Cleared so no partial code is shown after a failure.
                    InvitationCode = "";
                }
            }
            Busy = false;
            Refresh();
            // Cleared after Refresh, so GameStarted or GameNotStarted only turns true once
            // gameStarted reflects Rules.
            PageLoading = false;
        }

        private async Task OnCodeReceived(string code, string requestedUserId)
        {
            // Non-matching codes are ignored without any status change.
            if (RandomStringGenerator.Instance.CompareCode(code, invitationCode))
            {
                await SendApproval(requestedUserId);
            }
        }

        private async Task SendApproval(string appId)
        {
            Busy = true;
            StatusText = "Odotetaan hyväksyntää..";
            if(AppInstanceDefault.SignalRHelperDefault == null || AppInstanceDefault.Rules == null)
            {
                return;
            }
            // Passes the sender's id, the current match id and this device's player id to start
            // the game for the sender.
            var result = await AppInstanceDefault.SignalRHelperDefault.SignalRStartGame(appId, AppInstanceDefault.Rules.MatchId, AppInstanceDefault.Rules.StorageFunctions.PlayerId, true, 30);
            if (!result)
            {
                StatusText = "Peliin liittyminen epäonnistui!";
            }
            else
            {
                // On success navigation runs directly here; on failure only the status text
                // changes.
                onApproveingStarted();
            }            
            Busy = false;
        }

        private void Refresh()
        {
            // GameStarted mirrors whether AppInstanceDefault.Rules is set, then the base NotifyNow
            // is called.
            rules = AppInstanceDefault.Rules;
            if(rules != null)
            {
                GameStarted = true;
            }
            else
            {
                GameStarted = false;
            }
            NotifyNow();
        }
    }
}
