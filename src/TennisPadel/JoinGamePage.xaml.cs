/*
 * Lets the user join a game by invitation code, with the page bound to itself and its properties
 * forwarding to a JoinPageViewModel that holds the code, busy flag and status text. The view model
 * reports changes through a callback that passes property names back to the page. On each
 * appearance the code is cleared, the screen is prepared and first-time help may be shown. Join
 * failures are logged and shown as an alert. Navigation back to the main page is supplied to the
 * view model as a callback.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using TennisPadelBL;
using TennisPadelBL.ViewModelBase;

namespace TennisPadel;

public partial class JoinGamePage : ContentPage
{
    private readonly JoinPageViewModel viewModel;
    private readonly ILogger logger;
    private readonly IAppInstance appInstance;
    private bool cameraInUse;

    public JoinGamePage(ILoggerFactory loggerFactory, ILogger<JoinGamePage> logger)
    {
        InitializeComponent();
        appInstance = AppInstance.GetInstance().Result;
        // The logger factory is placed on the shared app instance before the view model is created
        // from it.
        appInstance.LoggerFactoryDefault = loggerFactory;
        this.logger = logger;
        viewModel = new JoinPageViewModel(appInstance, RelayPropertyChanged, false, NavigateToMain);

        JoinGameCommand = new Command(JoinGame, CanJoinGame);
        CancelJoinGameCommand = new Command(viewModel.CancelJoinGame);
        // Bindings resolve against this page's own properties rather than the view model directly.
        BindingContext = this;
    }
    public string InvitationCode
    {
        get => viewModel.InvitationCode;
        set => viewModel.InvitationCode = value;
    }

    public bool BusyGameStarting => viewModel.BusyGameStarting;

    public bool CameraInUse
    {
        get => cameraInUse;
        set
        {
            // Notifies only on a real change, and also announces CameraNotInUse because it is
            // derived from the same field.
            if (cameraInUse != value)
            {
                cameraInUse = value;
                OnPropertyChanged(nameof(CameraInUse));
                OnPropertyChanged(nameof(CameraNotInUse));
            }
        }
    }

    public bool CameraNotInUse => !cameraInUse;

    public bool StatusTextVisbile => viewModel.StatusTextVisible;
    public string StatusText => viewModel.StatusText;

    private void RelayPropertyChanged(string[] propertyNames)
    {
        // Raises notifications on the main thread so bindings and command state update on the UI
        // thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (string propertyName in propertyNames)
            {
                // This name asks the command to re-query CanJoinGame rather than naming a bindable
                // property.
                if (propertyName == nameof(JoinGameCommand))
                    JoinGameCommand.ChangeCanExecute();
                else
                {
                    OnPropertyChanged(propertyName);
                    // A changed code can change whether joining is allowed, so the command is
                    // re-queried as well.
                    if (propertyName == nameof(InvitationCode))
                        JoinGameCommand.ChangeCanExecute();
                }
            }
        });
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // Clears any code left over from a previous visit before the screen is shown.
        InvitationCode = "";
        await viewModel.ShowScreen();
        await UIHelper.ShowFirstTimeHelp(appInstance, ILocalStorage.BooleanSetting.JoinGamePageFirstTime, DisplayAlert);
    }
    public Command JoinGameCommand { get; set; }
    public Command CancelJoinGameCommand { get; set; }
    private async void JoinGame()
    {
        // An async void method has no caller that can observe its exceptions, so they are handled
        // here.
        try
        {
            await viewModel.JoinGameByCode();
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            logger.LogError(ex, "Error in JoinGame");
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
        }
    }

    private bool CanJoinGame() => viewModel.CanJoinGame();

    private void NavigateToMain()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The leading "//" makes this an absolute Shell route to the main page.
            await Shell.Current.GoToAsync("//MainPage");
        });
    }
}
