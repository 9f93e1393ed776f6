/*
 * A MAUI page that binds to itself and re-exposes the invitation view model's state as its own
 * properties. The view model reports changes through RelayPropertyChanged, which re-raises them on
 * the main thread and re-evaluates the share command and camera visibility. Appearing shows the
 * view model's screen and then first-time help. Disappearing clears the SignalR code callback.
 * Navigation to the main page is handed to the view model as a callback.
 */
namespace TennisPadel;
using Microsoft.Extensions.Logging;
using TennisPadelBL;
using TennisPadelBL.ViewModelBase;

public partial class InvitationPage : ContentPage
{
    readonly InvitationPageViewModel viewModel;
    readonly IAppInstance appInstance;
    bool cameraInUse;

    public InvitationPage(ILoggerFactory loggerFactory)
	{
        InitializeComponent();

        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;
        // Sharing is enabled only while the code is non-blank and the view model is not busy;
        // RelayPropertyChanged re-evaluates this whenever either value changes.
        ShareCodeCommand = new Command(ShareCode, () => !String.IsNullOrWhiteSpace(InvitationCode) && !Busy);
        viewModel = new InvitationPageViewModel(appInstance, RelayPropertyChanged, false, NavigateToMain);
        BindingContext = this;
    }

    public string StatusText => viewModel.StatusText;

    public bool StatusTextVisible => viewModel.StatusTextVisible;

    public Command ShareCodeCommand { get; set; }

    public bool GameStarted => viewModel.GameStarted;

    public bool GameNotStarted => viewModel.GameNotStarted;

    public bool PageLoading => viewModel.PageLoading;

    public string InvitationCode => viewModel.InvitationCode;

    public bool Busy => viewModel.Busy;

    public string QrText => viewModel.QrText;

    public bool CameraInUse
    {
        // A stored true stays hidden until the game starts, so the camera reads as in use only
        // when both flags hold.
        get => cameraInUse && viewModel.GameStarted;
        set
        {
            if (cameraInUse != value)
            {
                cameraInUse = value;
                OnPropertyChanged(nameof(CameraInUse));
            }
        }
    }

    public List<string> CodeOptions => viewModel.CodeOptions;
    public string SelectedCodeOption { get => viewModel.SelectedCodeOption; set => viewModel.SelectedCodeOption = value; }

    private void RelayPropertyChanged(string[] propertyNames)
    {
        // All notifications and command refreshes run on the UI thread, whichever thread the view
        // model reports from.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (string name in propertyNames)
            {
                OnPropertyChanged(name);
                if (name == nameof(InvitationCode) || name == nameof(Busy))
                {
                    ShareCodeCommand.ChangeCanExecute();
                }
                // CameraInUse is derived from GameStarted, so its binding must be refreshed along
                // with it.
                if (name == nameof(GameStarted))
                {
                    OnPropertyChanged(nameof(CameraInUse));
                }
            }
        });
    }

    private async void ShareCode()
    {
        await Share.Default.RequestAsync(new ShareTextRequest
        {
            Text = viewModel.InvitationCode,
            Title = UIHelper.GetTranslation("TP_Invitation_InvitationCode")
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        viewModel.ShowScreen();

        await UIHelper.ShowFirstTimeHelp(appInstance, ILocalStorage.BooleanSetting.InvitationPageFirstTime, DisplayAlert);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clears the SignalR helper's code-received callback while this page is not shown.
        appInstance.SignalRHelperDefault.OnCodeReceived = null;
    }

    void NavigateToMain()
    {
        // The view model calls this callback directly, so the route change is queued onto the main
        // thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Shell.Current.GoToAsync("//MainPage");
        });
    }
}
