/*
 * Shows and edits a match's scoring and device settings, then applies them to the current match.
 * The player, side change, match type, vibration and screen-on values pass through to a
 * SettingsPageViewModel, which reports its changes back through RelayPropertyChanged. The sets,
 * golden point, tie-break and speech flags live on the page and are written to local storage as
 * they change. OnAppearing loads those flags. ChangeSettingsCommand is enabled only while rules
 * exist and differ from the page values. Running it updates the rules, saves them for the match,
 * notifies the SignalR match client if one exists, and returns to the main page.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using TennisPadel_ClientServerShared;
using TennisPadelBL;
using TennisPadelBL.SignalR;
using TennisPadelBL.ViewModelBase;
using static TennisPadelBL.ILocalStorage;

namespace TennisPadel;

public partial class GameSettingsPage : ContentPage
{
	private readonly SettingsPageViewModel viewModel;
	private readonly ILogger logger;
	private readonly IAppInstance appInstance;
    public Command ChangeSettingsCommand { get; set; }
    public GameSettingsPage(ILoggerFactory loggerFactory, ILogger<GameSettingsPage> logger)
    {
        InitializeComponent();

        // Blocks until the shared app instance is ready. It receives the logger factory before the
        // view model is built with it, and its Rules, storage and SignalR helper are used
        // throughout the page.
        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;
        viewModel = new SettingsPageViewModel(appInstance,RelayPropertyChanged,NavigateToMain,false);
        ChangeSettingsCommand = new Command(ChangeSettings, CanChangeSettings);
        // XAML binds to the page itself, so every binding goes through these wrapper properties
        // rather than the view model.
        this.BindingContext = this;

		this.logger = logger;
    }

    public string PlayerOnLeft { get => viewModel.PlayerOnLeft; set => viewModel.PlayerOnLeft= value; }
    public ObservableCollection<string> Players { get => viewModel.Players; }

    /// <summary>
    /// The command is re-evaluated here because the side change rule takes part in SameSettings.
    /// </summary>
    public string SideChangeRule { get => viewModel.SideChangeRule; set { viewModel.SideChangeRule = value; ChangeSettingsCommand.ChangeCanExecute(); } }
    public ObservableCollection<string> SideChangeSelections { get => viewModel.SideChangeSelections; }

    public bool VibrateInUseVisible { get => viewModel.VibrateInUseVisible; }

    public bool VibrateInUse { get => viewModel.VibrateInUse; set => viewModel.VibrateInUse = value; }

    public bool KeepScreenOn { get => viewModel.KeepScreenOn; set => viewModel.KeepScreenOn = value; }

    /// <summary>
    /// The view model passes the names of changed properties, and they are raised on the page, so
    /// they must match the page's property names. Raising on the main thread keeps UI updates there
    /// even when the callback runs elsewhere.
    /// </summary>
    private void RelayPropertyChanged(string[] propertyNames)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (string propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        });
    }

    public string MatchType { get => viewModel.MatchType; set => viewModel.MatchType = value; }
    public List<string> MatchTypes { get => viewModel.MatchTypes; }

    private bool sets;
	public bool Sets
	{
		get => sets;
		set
		{
			// The equality guard skips the storage write and command refresh when nothing changed.
			// These setters raise no PropertyChanged, so OnAppearing raises it itself after
			// loading.
			if (sets != value)
			{
				sets = value;
				appInstance.LocalStorageDefault.SetBoolean(BooleanSetting.Sets, value);
                ChangeSettingsCommand.ChangeCanExecute();

			}
		}
	}

	private bool winDirectlyOn50;
	public bool WinDirectlyOn50
	{
		get => winDirectlyOn50;
		set
		{
			if (winDirectlyOn50 != value)
			{
				winDirectlyOn50 = value;
				appInstance.LocalStorageDefault.SetBoolean(BooleanSetting.GoldenPoint, value);
                ChangeSettingsCommand.ChangeCanExecute();
            }
		}
	}

	private bool tieBreak;
	public bool TieBreak
	{
		get => tieBreak;
		set
		{
			if (tieBreak != value)
			{
				tieBreak = value;
				appInstance.LocalStorageDefault.SetBoolean(BooleanSetting.Tiebreak, value);
                ChangeSettingsCommand.ChangeCanExecute();
            }
		}
	}

	private bool speechInUse;
	public bool SpeechInUse
	{
		get => speechInUse;
		set
		{
			if (speechInUse != value)
			{
				speechInUse = value;
                // Unlike the other flags, this setter raises its own notification because
                // OnAppearing assigns it through the setter. The storage write is queued on the
                // main thread.
                OnPropertyChanged(nameof(SpeechInUse));
				MainThread.BeginInvokeOnMainThread(async () =>
				{
                    await appInstance.LocalStorageDefault.SetBoolean(BooleanSetting.SpeechInUse, speechInUse);
                });
			}
		}
	}

    private bool SameSettings(Rules rules)
    {
        // The displayed side change selection is translated through SideChangeMappings before it
        // is compared. A selection missing from the map yields the type's default value.
        if (WinDirectlyOn50 == rules.WinDirectlyOn50 &&
            Sets == rules.Sets &&
            TieBreak == rules.TieBreakInUse &&
            viewModel.SideChangeMappings.GetValueOrDefault(SideChangeRule) == rules.SideChangeRule)
        {
            return true;
        }
        return false;
    }

    private bool CanChangeSettings(object parameter)
    {
        return appInstance.Rules != null && !SameSettings(appInstance.Rules);
    }
    private async void ChangeSettings(object e)
    {
        try
        {
            // Without loaded rules and a match id, the command does nothing and the page stays
            // open.
            if (appInstance.Rules != null && appInstance.Rules.MatchId != null)
            {
                appInstance.Rules.Sets = Sets;
                appInstance.Rules.WinDirectlyOn50 = WinDirectlyOn50;
                appInstance.Rules.TieBreakInUse = TieBreak;
                // The rule's side change value is read from local storage, not from the
                // SideChangeRule property.
                string sideChangeRule = await appInstance.LocalStorageDefault.GetString(StringSetting.SideChange);
                appInstance.Rules.SideChangeRule = sideChangeRule;
                // Sums points, games and sets over all players. For example, one player with 1
                // point gives 1, so the warning is shown, while a fresh match sums to 0 and shows
                // no warning.
                if (appInstance.Rules.PlayerScores.Values.Select(s => s.Points + s.Games + s.Sets).Sum() > 0)
                {
                    await DisplayAlert("Varoitus", "Asetukset astuvat voimaan vain tästä eteenpäin, voit palata Peru toiminnolla taaksepäin ja syöttää pisteet uudelleen niin pisteet noudattavat uusia sääntöjä.", "Ok");
                }
                  
                await appInstance.Rules.StorageFunctions.UpdateMatchSettings(appInstance.Rules.MatchId,
                    WinDirectlyOn50, Sets, TieBreak, sideChangeRule);

                // Other clients are notified only when a match client exists.
                MatchClient? matchClient = appInstance.SignalRHelperDefault.GetMatchClient();
                if (matchClient != null)
                {
                    await matchClient.SettingsChanged();
                }
                NavigateToMain();
            }
        }
        catch (Exception ex)
        {
            // The rule fields were already changed in memory before any storage or SignalR failure
            // reaches here.
            Crashes.TrackError(ex);
            Crashes.TrackError(ex);
            logger.LogError(ex, "Error changing settings");
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await viewModel.ShowScreen(false);
        // Writing the backing fields directly avoids saving the just-loaded values back to
        // storage.
        sets = await appInstance.LocalStorageDefault.GetBoolean(BooleanSetting.Sets);
        OnPropertyChanged(nameof(Sets));
        winDirectlyOn50 = await appInstance.LocalStorageDefault.GetBoolean(BooleanSetting.GoldenPoint);
        OnPropertyChanged(nameof(WinDirectlyOn50));
        tieBreak = await appInstance.LocalStorageDefault.GetBoolean(BooleanSetting.Tiebreak);
        OnPropertyChanged(nameof(TieBreak));
        SpeechInUse = await appInstance.LocalStorageDefault.GetBoolean(BooleanSetting.SpeechInUse);

        // The vibration option is shown only on devices that support vibration.
        if (Vibration.Default.IsSupported)
        {
            viewModel.VibrateInUseVisible = true;
        }
        else
        {
            viewModel.VibrateInUseVisible = false;
        }
    }

    private void NavigateToMain()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // The "//" prefix is an absolute Shell route to MainPage. It is dispatched to the main
            // thread because the view model can call this as a callback.
            await Shell.Current.GoToAsync($"//{nameof(MainPage)}");
        });
    }
}
