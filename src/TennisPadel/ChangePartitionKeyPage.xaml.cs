/*
 * Replaces the locally stored player identifier (partition key), either with a freshly generated
 * one or with an existing one entered together with its app id. Bound properties raise change
 * notifications, and those feeding CanChangePartitionKey also re-evaluate the change command, so
 * it enables only when both entered ids are valid and the page is not busy. A change checks and,
 * if needed, adds storage write permissions before the key is persisted. SetPartitionKey writes
 * storage first and then clears the input fields, and OnAppearing refreshes the game flags and
 * reloads the stored key.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TennisPadelBL;
using TennisPadelBL.Storage;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Graphics.Text;
using TennisPadel_ClientServerShared;
using static TennisPadelBL.ILocalStorage;
using System.Security.Cryptography;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Microsoft.Maui.Devices.Sensors;
using Syncfusion.Maui.DataGrid;

namespace TennisPadel;

public partial class ChangePartitionKeyPage : ContentPage
{
    private bool cameraInUse = false;
    private bool busy = false;
    private readonly ILoggerFactory loggerFactory;
    private readonly IAppInstance appInstance;

    public string OriginalPartitionKey {
        get => originalPartitionKey;
        set {
            if (originalPartitionKey != value) {
                originalPartitionKey = value;
                OnPropertyChanged(nameof(OriginalPartitionKey));
            }
        }
    }
    public string NewPartitionKey { 
        get => newPartitionKey; 
        set { 
            if (newPartitionKey != value) {
                newPartitionKey = value;
                OnPropertyChanged(nameof(NewPartitionKey));
                // Re-runs CanChangePartitionKey so the command's enabled state follows the typed
                // value; AppId and Busy do the same.
                ChangePartitionKeyCommand.ChangeCanExecute();
            }
        }
    }
    public string AppId {
        get => appId;
        set {
            if (appId!= value) {
                appId = value;
                OnPropertyChanged(nameof(AppId));
                ChangePartitionKeyCommand.ChangeCanExecute();
            }
        }
    }
    public bool CameraInUse {
        get => cameraInUse; 
        set {
            if (cameraInUse != value) {
                cameraInUse = value;
                OnPropertyChanged(nameof(CameraInUse));
            }
        }
    }
    /// <summary>
    /// Computed from Rules without its own notification, so OnAppearing raises it and
    /// GameNotRunning manually.
    /// </summary>
    public bool GameRunning => appInstance.Rules != null;
    public bool GameNotRunning => !GameRunning;
    public bool Busy {
        get => busy;
        set {
            if (busy != value) {
                busy = value;
                OnPropertyChanged(nameof(Busy));
                ChangePartitionKeyCommand.ChangeCanExecute();
            }
        }
    }
    public ObservableCollection<DateTimeOffset> MatchTimes { get; set; } 
    public Command InitNewPartitionKeyCommand { get; set; }
    public Command ChangePartitionKeyCommand { get; set; }

    string originalPartitionKey = "";
    string newPartitionKey = "";
    string appId = "";

    public ChangePartitionKeyPage(ILoggerFactory loggerFactory)
    {
        InitializeComponent();

        // Blocks the constructor synchronously until the shared instance task completes.
        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;
        this.loggerFactory = loggerFactory;

        MatchTimes = new ObservableCollection<DateTimeOffset>();
        InitNewPartitionKeyCommand = new Command(InitNewPartitionKey);
        ChangePartitionKeyCommand = new Command(ChangePartitionKey, CanChangePartitionKey);
        BindingContext = this;
    }

    /// <summary>
    /// Clearing both inputs after saving makes CanChangePartitionKey false until new ids are typed.
    /// </summary>
    async Task SetPartitionKey(string partitionKey) {
        await appInstance.LocalStorageDefault.SetString(StringSetting.PartitionKey, partitionKey);
        OriginalPartitionKey = partitionKey;
        NewPartitionKey = "";
        AppId = "";
    }

    async void InitNewPartitionKey() {
        // The generated id is stored directly, with no permission check against storage.
        string playerId = RandomStringGenerator.Instance.GetPlayerId();
        Busy = true;
        await SetPartitionKey(playerId);
        Busy = false;
    }
    
    async void ChangePartitionKey() {
        // Refuses when this install has no app id of its own or when game rules are loaded.
        if (string.IsNullOrWhiteSpace(appInstance.AppId) || appInstance.Rules != null) {
            await DisplayAlert("Info", "Et voi vaihtaa pelaajatunnusta jos peli on käynnissä.", "Ok");
            return;
        }
        Busy = true;
        // The storage client targets the entered key and app id, not the current ones.
        StorageFunctions storage = new StorageFunctions(LocalStorage.API_URL, NewPartitionKey, AppId, loggerFactory);

        try {
            // The entered app id must already have write access to the target key; this device's
            // own app id is then granted access if missing. A failed grant returns without an
            // alert and leaves the key unchanged.
            if (await storage.HasWritePermissions(AppId)) {
                if (!await storage.HasWritePermissions(appInstance.AppId)) {
                    if (!await storage.AddWritePermissions(appInstance.AppId)) {
                        Busy = false;
                        return;
                    }
                }
                await SetPartitionKey(NewPartitionKey);
                await DisplayAlert("Info", "Pelaajatunnus on vaihdettu", "Ok");
            } else {
                await DisplayAlert("Varoitus", "Pelaajatunnuksen muuttaminen epäonnistui, tarkasta tunnukset ja yritä uudelleen", "Ok");
            }
        } catch {
            // Any exception from the permission calls or saving ends here, and Busy is still reset
            // below.
            await DisplayAlert("Virhe", "Virhe pelaajatunnuksen vaihdossa", "Ok");
        }

        Busy = false;
    }

    private bool CanChangePartitionKey() {
        // Both ids must pass the generator's format checks; for example, a valid player id with an
        // empty app id keeps the command disabled.
        return !Busy && (RandomStringGenerator.Instance.IsValidPlayerId(NewPartitionKey) && RandomStringGenerator.Instance.IsValidAppId(AppId));
    }

    protected override async void OnAppearing() {
        base.OnAppearing();
        OnPropertyChanged(nameof(GameRunning));
        OnPropertyChanged(nameof(GameNotRunning));

        // Reloads the stored key each time the page shows, so changes made elsewhere appear.
        OriginalPartitionKey = await appInstance.LocalStorageDefault.GetString(StringSetting.PartitionKey);
    }
}
