using TennisPadelBL;
using TennisPadelBL.ViewModelBase;
using TennisPadel_ClientServerShared;
using Players = TennisPadel_ClientServerShared.Players;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
#if ANDROID
using Android.Content.PM;
#endif

namespace TennisPadel;

public partial class MainPage : ContentPage
{
	private readonly MatchPageViewModel viewModel;
	private readonly ILogger logger;
    private readonly IAppInstance appInstance;

    public Command AddPointsPlayer1Command { get; set; }
    public Command AddPointsPlayer2Command { get; set; }
    public Command UndoCommand { get; set; }
    public Command EndGameCommand { get; set; }

    public string LeftName1 => viewModel.Left.Name1;
    public bool LeftName1Serving => viewModel.Left.Name1Serving;
    public bool LeftName2Visible => viewModel.Left.Name2Visible;
    public string LeftName2 => viewModel.Left.Name2;
    public bool LeftName2Serving => viewModel.Left.Name2Serving;

    public string RightName1 => viewModel.Right.Name1;
    public bool RightName1Serving => viewModel.Right.Name1Serving;
    public bool RightName2Visible => viewModel.Right.Name2Visible;
    public string RightName2 => viewModel.Right.Name2;
    public bool RightName2Serving => viewModel.Right.Name2Serving;

    public bool SetsVisible => viewModel.SetsVisible;
    public string LeftSets => viewModel.Left.Sets;
    public string RightSets => viewModel.Right.Sets;

    public string LeftGames => viewModel.Left.Games;
    public string RightGames => viewModel.Right.Games;

    public string LeftPoints => viewModel.Left.Points;
    public string RightPoints => viewModel.Right.Points;

    public string CurrentServer => viewModel.CurrentServer;
    public string CurrentSide => viewModel.CurrentSide;

    public bool GameStarted => viewModel.GameStarted;
    public bool GameNotStarted => viewModel.GameNotStarted;

    public string SpecialVersion => viewModel.SpecialVersion;

    public string StatusText => viewModel.StatusText;
    public bool StatusTextVisible => viewModel.StatusTextVisible;

    public bool Offline => viewModel.Offline;
    public bool Busy => viewModel.Busy;

    private bool speech = true;
    private bool vibrate = true;

    public MainPage(ILoggerFactory loggerFactory, ILogger<MainPage> logger)
    {
        InitializeComponent();

        this.logger = logger;
        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;

        viewModel = new MatchPageViewModel(
            appInstance,
            RelayPropertyChanged,
            false, 
            Speak,
            OnGameEnded
        );

        AddPointsPlayer1Command = new Command(AddPointsPlayer1, () => !Busy);
        AddPointsPlayer2Command = new Command(AddPointsPlayer2, () => !Busy);
        UndoCommand = new Command(Undo, () => viewModel.CanUndo);
        EndGameCommand = new Command(EndGame);

        BindingContext = this;

        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    private async void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        if (e.NetworkAccess != NetworkAccess.Internet)
            viewModel.Offline = true;
        else
        {
            viewModel.Offline = false;
            if (appInstance.Rules != null)
            {
                await viewModel.ReloadRules();
                var playerOnLeft = await appInstance.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PlayerOnLeft);
                viewModel.ShowScreen(playerOnLeft);
            }
        }
    }

    private void OnGameEnded()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Shell.Current.GoToAsync($"//{nameof(PlayersPage)}");
        });
    }

    private void RelayPropertyChanged(string[] propertyNames)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (var propertyName in propertyNames)
            {
                if (propertyName == nameof(Busy))
                {
                    AddPointsPlayer1Command.ChangeCanExecute();
                    AddPointsPlayer2Command.ChangeCanExecute();
                    UndoCommand.ChangeCanExecute();
                }
                if (propertyName == nameof(viewModel.CanUndo))
                {
                    UndoCommand.ChangeCanExecute();
                }
                OnPropertyChanged(propertyName);
            }
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

#if ANDROID
        var activity = Platform.CurrentActivity;

        if (activity != null)
        {
            // Force portrait to reset
            activity.RequestedOrientation = ScreenOrientation.Portrait;

            // Return to sensor control
            activity.RequestedOrientation = ScreenOrientation.Sensor;
        }
#endif

        speech = await appInstance.LocalStorageDefault.GetBoolean(ILocalStorage.BooleanSetting.SpeechInUse);
        vibrate = await appInstance.LocalStorageDefault.GetBoolean(ILocalStorage.BooleanSetting.VibrateInUse);

        var playerOnLeft = await appInstance.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PlayerOnLeft);
        viewModel.ShowScreen(playerOnLeft);

        if (await appInstance.LocalStorageDefault.GetBoolean(ILocalStorage.BooleanSetting.KeepScreenOn))
            DeviceDisplay.Current.KeepScreenOn = true; //To keep screen on

        await UIHelper.ShowFirstTimeHelp(appInstance, ILocalStorage.BooleanSetting.MatchPageFirstTime, DisplayAlert);
    }

    protected override async void OnDisappearing()
    {
        if (appInstance != null && await appInstance.LocalStorageDefault.GetBoolean(ILocalStorage.BooleanSetting.KeepScreenOn))
            DeviceDisplay.Current.KeepScreenOn = false; //To set back normal behaviour

        base.OnDisappearing();
    }

    public async Task Speak(string toSpeak)
    {
        if (speech)
            await TextToSpeech.Default.SpeakAsync(toSpeak);
    }

    private async void AddPointsPlayer1()
    {
        await AddPoints(Players.Player1);
    }

    private async void AddPointsPlayer2()
    {
        await AddPoints(Players.Player2);
    }

    private void DisplayGeneralErrorSafe()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"),
                UIHelper.GetTranslation("TP_ConnectionErrorMessage"), 
                UIHelper.GetTranslation("TP_Ok"));
        });
    }

    private void OnException(Exception exception, string method)
    {
        Crashes.TrackError(exception);
        logger.LogError(exception, "Main page error {method}", method);
        DisplayGeneralErrorSafe();
    }

    private async Task AddPoints(Players player)
    {
        if (Vibration.Default.IsSupported && vibrate)
            Vibration.Default.Vibrate();

        try
        {
            await viewModel.AddPoints(player);
        }
        catch (Exception exception)
        { OnException(exception, nameof(AddPoints)); }
    }

    private async void Undo()
    {
        if (Vibration.Default.IsSupported && vibrate)
            Vibration.Default.Vibrate();

        try
        {
            await viewModel.Undo();
        }
        catch (Exception exception)
        { OnException(exception, nameof(Undo)); }
    }

    private async void EndGame()
    {
        if (await DisplayAlert(UIHelper.GetTranslation("TP_Verification"), 
            UIHelper.GetTranslation("TP_SureToEndGame"),
            UIHelper.GetTranslation("TP_Yes"), 
            UIHelper.GetTranslation("TP_No")))
        {
            try
            {
                var result = await viewModel.EndGame();
                if (!result)
                {
                    await DisplayAlert(UIHelper.GetTranslation("TP_Error"), 
                        UIHelper.GetTranslation("TP_ConnectionErrorMessage"), 
                        UIHelper.GetTranslation("TP_Ok"));
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                logger.LogError(exception, "Error ending game");
                await DisplayAlert(UIHelper.GetTranslation("TP_Error"), 
                    UIHelper.GetTranslation("TP_ConnectionErrorMessage"), 
                    UIHelper.GetTranslation("TP_Ok"));
            }
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Turned sideways on the match page: show the big scores.
        if (width > height && Application.Current is not null && Shell.Current?.CurrentPage == this)
        {
            Application.Current.MainPage = new LandscapeMatchPage(appInstance.LoggerFactoryDefault);
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        var point = e.GetPosition(ClickableGrid);
        var width = ClickableGrid.Width / 2;

        if (point != null && point.Value.X < width - 15)
            AddPointsPlayer1();

        if (point != null && point.Value.X > width + 15)
            AddPointsPlayer2();
    }
}
