/*
 * A MAUI page that binds to itself and passes most of its state and actions to a
 * PlayersPageViewModel, which is created only in OnAppearing. Until then, the bound properties
 * return fallbacks (empty text, empty lists, Busy true) and the commands do nothing. The view
 * model reports changes through RelayPropertyChanged, which raises them again on the main thread
 * and refreshes dependent properties and command states. Assigning players to the two sides is
 * handled here, by moving names between Player1s and Player2s.
 */
using TennisPadelBL;
using TennisPadelBL.ViewModelBase;
using Microsoft.Maui.Dispatching;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;

namespace TennisPadel;

public partial class PlayersPage : ContentPage
{
    private IAppInstance appInstance;
    private readonly ILoggerFactory loggerFactory;
    /// <summary>
    /// Null until OnAppearing assigns it, so every member that uses it checks for null first.
    /// </summary>
    private PlayersPageViewModel viewModel;
    public Command AddPlayerCommand { get; set; }
    public Command<string> RemovePlayerCommand { get; set; }
    public Command AddPlayer1Command { get; set; }
    public Command RemovePlayer1Command { get; set; }
    public Command AddPlayer2Command { get; set; }
    public Command RemovePlayer2Command { get; set; }
    public bool StartNewCommandVisible => !Busy;
    public Command ResumeLastMatchCommand { get; set; }
    public Command CancelWaitingForPairs { get; set; }

    public PlayersPage(ILoggerFactory loggerFactory)
    {
		InitializeComponent();
        this.loggerFactory = loggerFactory;
        AddPlayerCommand = new Command(AddPlayer, CanAddPlayer);
        RemovePlayerCommand = new Command<string>(RemovePlayer);
        // All four side commands share AddRemoveToGame, with flags for add versus remove and side
        // 1 versus side 2; Command<string> derives from Command, so the string CommandParameter
        // reaches the lambda.
        AddPlayer1Command = new Command<string>(player => AddRemoveToGame(player, true, true));
        RemovePlayer1Command = new Command<string>(player => AddRemoveToGame(player, false, true));
        AddPlayer2Command = new Command<string>(player => AddRemoveToGame(player, true, false));
        RemovePlayer2Command = new Command<string>(player => AddRemoveToGame(player, false, false));
        StartNewGameCommand = new Command(StartNewGame, CanStartNewGame);
        ResumeLastMatchCommand = new Command(ResumeLastMatch);
        CancelWaitingForPairs = new Command(() => NavigateToMain());
        // XAML bindings resolve against the page's own properties, which read through to
        // viewModel.
        BindingContext = this;
    }
    private void AddPlayer(object e)
    {
        viewModel?.AddPlayer();
    }

    private bool CanAddPlayer(object parameter)
    {
        // Returns false while viewModel is null, so adding is disabled until the page has
        // appeared.
        return viewModel?.CanAddPlayer(parameter) ?? false;
    }

    private void RemovePlayer(string player)
    {
        viewModel?.RemovePlayer(player);
    }
    private bool CanStartNewGame(object parameter)
    {
        return viewModel?.CanStartNewGame(parameter) ?? false;
    }

    private void ResumeLastMatch(object e)
    {
        viewModel?.ResumeLastMatch();
    }

	// schedule async work 
	protected async override void OnAppearing()
	{
        base.OnAppearing();
        // The logger factory is handed to the shared instance before the SignalR connection is
        // requested.
        appInstance = await AppInstance.GetInstance();
        appInstance.LoggerFactoryDefault = loggerFactory;
        try
        {
            // A connection failure is logged and shown but does not stop setup; the view model is
            // still created below.
            await appInstance.SignalRHelperDefault.GetOrInitConnectionClient();
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            loggerFactory.CreateLogger<PlayersPage>().LogError(ex, "Error connecting");
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
        }
        viewModel = new PlayersPageViewModel(appInstance, RelayPropertyChanged, false, NavigateToMain, DisplayAlertSafe);
        await viewModel.ShowScreen();
        // Runs only after ShowScreen has completed.
        await UIHelper.ShowFirstTimeHelp(appInstance, ILocalStorage.BooleanSetting.PlayersPageFirstTime, DisplayAlert);
    }


    private async void StartNewGame(object e)
    {
        if (viewModel == null)
        {
            return;
        }
        // When Rules is set, the user must confirm ending the current game; declining, or an
        // EndGame failure, returns without starting a new game.
        if(appInstance?.Rules != null)
        {
            bool ok = await DisplayAlert(UIHelper.GetTranslation("TP_Verification"), UIHelper.GetTranslation("TP_SureToEndGame"), UIHelper.GetTranslation("TP_Yes"), UIHelper.GetTranslation("TP_No"));
            if (ok)
            {
                try
                {
                    await viewModel.EndGame();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    loggerFactory.CreateLogger<PlayersPage>().LogError(ex, "Error ending game");
                    await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
                    return;
                }
            }
            else
            {
                return;
            }
        }
        await viewModel.StartNewGame();
	}

    /// <summary>
    /// All work is posted to the main thread, so callers on any thread can use this callback
    /// safely.
    /// </summary>
    private void RelayPropertyChanged(string[] propertyNames)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (string propertyName in propertyNames)
            {
                // The start command's enabled state depends on both side lists, so it is
                // re-queried whenever either list changes.
                if (propertyName == nameof(Player1s) || propertyName == nameof(Player2s))
                {
                    StartNewGameCommand.ChangeCanExecute();
                }
                OnPropertyChanged(propertyName);
                // Properties computed from other values get their own notifications, because
                // bindings cannot see the dependency.
                if (propertyName == nameof(Busy))
                {
                    OnPropertyChanged(nameof(StartNewCommandVisible));
                    OnPropertyChanged(nameof(ResumeLastMatchVisible));
                }
                if (propertyName == nameof(NewPlayer))
                {
                    AddPlayerCommand.ChangeCanExecute();
                }
                if (propertyName == nameof(WaitingForPairs))
                {
                    OnPropertyChanged(nameof(NotWaitingForPairs));
                }
            }
        });
    }

    public string SpecialVersion => viewModel?.SpecialVersion ?? "";
    public bool SpecialVersionVisible => viewModel?.SpecialVersionVisible ?? false;

    public bool ResumeLastMatchVisible => viewModel?.ResumeLastMatchVisible ?? false;

    /// <summary>
    /// Defaults to true, so StartNewCommandVisible stays false until the view model exists.
    /// </summary>
    public bool Busy => viewModel?.Busy ?? true;
    public bool WaitingForPairs => viewModel?.WaitingForPairs ?? false;
    /// <summary>
    /// Kept as the negation of WaitingForPairs; RelayPropertyChanged raises both together.
    /// </summary>
    public bool NotWaitingForPairs => !(viewModel?.WaitingForPairs ?? false);
    public string MatchType
    {
        get => viewModel?.MatchType ?? "";
        set
        {
            if (viewModel != null)
            {
                viewModel.MatchType = value;
            }
        }
    }
    public List<string> MatchTypes => viewModel?.MatchTypes ?? [];
    public ObservableCollection<string> Players => viewModel?.Players ?? [];
    public ObservableCollection<string> Player1s => viewModel?.Player1s ?? [];
    public ObservableCollection<string> Player2s => viewModel?.Player2s ?? [];
    public string NewPlayer
    { 
        get => viewModel?.NewPlayer ?? "";
        set
        {
            if (viewModel != null)
            {
                viewModel.NewPlayer = value;
            }
        }
    }

    public Command StartNewGameCommand { get; set; }
    /// <summary>
    /// Posts the alert and returns at once, so the caller does not wait for it to be dismissed.
    /// </summary>
    private void DisplayAlertSafe(string title, string message, string ok)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await DisplayAlert(title, message, ok);
        });
    }
    /// <summary>
    /// Ignores duplicates; when the list already holds two or more names, the oldest is dropped
    /// first. Example: ["A","B"] plus "C" gives ["B","C"].
    /// </summary>
    private static void Add(ObservableCollection<string> list, string player)
    {
        if (!list.Contains(player))
        {
            if (list.Count > 1)
            {
                list.RemoveAt(0);
            }
            list.Add(player);
        }
    }
    /// <summary>
    /// Adding to one side first removes the name from the other side, so a player is never on both
    /// sides.
    /// </summary>
    private void AddRemoveToGame(string player, bool add, bool starter)
    {
        if (starter)
        {
            if (add)
            {
                Player2s.Remove(player);
                Add(Player1s, player);
            }
            else
            {
                Player1s.Remove(player);
            }
        }
        else
        {
            if (add)
            {
                Player1s.Remove(player);
                Add(Player2s, player);
            }
            else
            {
                Player2s.Remove(player);
            }
        }
        // The changes are made here rather than in the view model, so the page raises the
        // notifications itself, and that also refreshes StartNewGameCommand.
        RelayPropertyChanged([nameof(Player1s), nameof(Player2s)]);
    }

    public static void NavigateToMain()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The "//" prefix makes this an absolute Shell route, which replaces the current
            // navigation stack.
            await Shell.Current.GoToAsync("//MainPage");
        });
    }
}
