/*
 * Shows the player id that local storage holds and lets the user share it, together with the app
 * id, as text, or open a web page for it. Each time the page appears, OnAppearing reloads the
 * stored key. Setting it through PlayerId refreshes the bindings, the shared text and whether the
 * browser command is enabled. The app instance is fetched once in the constructor and used by both
 * the load and the shared text.
 */
using TennisPadel_ClientServerShared;
using TennisPadelBL;

namespace TennisPadel;

public partial class PartitionKeyPage: ContentPage
    {
    private string storedPartitionKey = string.Empty;
    private string playerId = string.Empty;
    private bool busy = false;
    private readonly IAppInstance appInstance;

    public string PlayerId
        {
        get => playerId;
        set
            {
            if( playerId != value )
                {
                playerId = value;
                OnPropertyChanged();
                // Whether the browser button is enabled depends on PlayerId, so bound controls
                // must query CanOpenInBrowser again after each change.
                OpenInBrowserCommand.ChangeCanExecute();
                OnPropertyChanged( nameof( QrText ) );
                }
            }
        }
    public bool Busy
        {
        get => busy;
        set
            {
            if( busy != value )
                {
                busy = value;
                OnPropertyChanged();
                }
            }
        }
    public string ShareAppIdText { get; set; }

    public Command ShareAppIdsCommand { get; set; }

    public Command OpenInBrowserCommand { get; set; }

    /// <summary>
    /// Two labelled lines, the player id and then the app id, sent by ShareAppIds.
    /// </summary>
    private string QrText => $"{Constants.PELAAJATUNNUS}: {PlayerId}{Environment.NewLine}{Constants.OHJELMATUNNUS}: {appInstance.AppId}";

    public PartitionKeyPage()
        {
        InitializeComponent();
        // The constructor waits for the task here so that appInstance is set before OnAppearing or
        // QrText use it.
        appInstance = AppInstance.GetInstance().Result;
        ShareAppIdsCommand = new Command( ShareAppIds );
        OpenInBrowserCommand = new Command( OpenInBrowser, CanOpenInBrowser );
        ShareAppIdText = "Jaa tunnukset";
        BindingContext = this;
        }

    protected override async void OnAppearing()
        {
        base.OnAppearing();

        // This runs on every appearance, so a key stored while the page was hidden is shown when
        // it is opened again.
        storedPartitionKey = await appInstance.LocalStorageDefault.GetString( ILocalStorage.StringSetting.PartitionKey );
        PlayerId = storedPartitionKey;
        }

    async void ShareAppIds()
        {
        await Share.Default.RequestAsync( new ShareTextRequest()
            {
            Text = QrText,
            Title = "Pelaajatunnukset"
            } );
        }
    async void OpenInBrowser()
        {
        // The player id is appended as it is to the base web address to form the page link.
        var uri = new Uri( LocalStorage.WEB_URL + PlayerId );
        await Browser.Default.OpenAsync( uri, BrowserLaunchMode.SystemPreferred );
        }
    bool CanOpenInBrowser()
        {
        return RandomStringGenerator.Instance.IsValidPlayerId( PlayerId );
        }
    }
