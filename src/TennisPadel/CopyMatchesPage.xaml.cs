/*
 * Lists the matches stored under a player id and copies the ones the user selects to new match
 * ids. OnAppearing reads the partition key from local storage, generating a player id when none is
 * saved, builds the storage functions and sets PlayerId; a valid id makes the setter call
 * GetHistory, which refills Matches. Expanding a match marks it as selected and calls
 * ChangeExpanded, which re-evaluates CopySelectedCommand. CopySelected copies each expanded match,
 * collapses it and reloads the list, while the shared Busy flag keeps the copy command disabled.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using TennisPadelBL;
using TennisPadelBL.Model;
using TennisPadel_ClientServerShared;
using Color = Microsoft.Maui.Graphics.Color;

namespace TennisPadel;

public partial class CopyMatchesPage : ContentPage
{
    private readonly ILogger logger;
    private readonly IAppInstance appInstance;
    /// <summary>
    /// Stays null until OnAppearing runs, so CopySelected and GetHistory return early before then.
    /// </summary>
    private IStorageFunctions? storageFunctions;
    private bool busy;
    private bool copySelectedVisible = false;
    public Command CopySelectedCommand { get; set; }

    public Command OpenInBrowserCommand { get; set; }


    public ObservableCollection<MatchModel> Matches { get; set; }

    private string playerId = "";

    public CopyMatchesPage(ILoggerFactory loggerFactory, ILogger<CopyMatchesPage> logger)
    {
        InitializeComponent();
        this.appInstance = AppInstance.GetInstance().Result;
        this.appInstance.LoggerFactoryDefault = loggerFactory;
        this.logger = logger;
        Matches = new ObservableCollection<MatchModel>();
        // Both commands have can-execute predicates, so ChangeCanExecute must be called whenever
        // Busy, PlayerId or a match's Expanded flag changes.
        CopySelectedCommand = new Command(() => CopySelected(), () => CanCopySelected());
        OpenInBrowserCommand = new Command(() => OpenInBrowser(), () => CanOpenInBrowser());
        // Lets the XAML bind straight to this page's commands and properties.
        BindingContext = this;
    }
    public bool Busy

    {

        get

        {

            return busy;

        }

        set

        {

            if (busy != value)

            {

                busy = value;

                OnPropertyChanged();

            }

        }

    }

    public string PlayerId
    {
        get
        {
            return playerId;
        }
        set
        {
            if (playerId != value)
            {
                playerId = value;
                // An id that fails validation is still stored and announced, but the list is not
                // reloaded for it.
                if(RandomStringGenerator.Instance.IsValidPlayerId(playerId))
                {
                    GetHistory(playerId);
                }
                OnPropertyChanged();
                // The browser command depends on PlayerId being valid, so it is re-checked after
                // every change.
                OpenInBrowserCommand.ChangeCanExecute();
            }
        }
    }

    public bool CopySelectedVisible
    {
        get
        {
            return copySelectedVisible;
        }
        set
        {
            if (copySelectedVisible!= value)
            {
                copySelectedVisible = value;
                OnPropertyChanged();
            }
        }
    }
    private async void OpenInBrowser()
    {
        // The address is WEB_URL with the player id appended.
        Uri uri = new Uri(LocalStorage.WEB_URL + PlayerId);
        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
    }

    private bool CanOpenInBrowser()
    {
        return RandomStringGenerator.Instance.IsValidPlayerId(PlayerId);
    }

    private bool CanCopySelected()
    {
        if (!Busy)
        {
            // A match counts as selected when it is expanded, so copying needs at least one
            // expanded match.
            return Matches.Where(m => m.Expanded).Any();
        }
        return false;
    }

    private async void CopySelected()
    {
        if (storageFunctions == null)
            return;
        Busy = true;
        // Re-evaluating the command right after setting Busy disables the copy button while
        // copying runs.
        CopySelectedCommand.ChangeCanExecute();

        // The snapshot is taken before the loop, so collapsing matches does not change what is
        // iterated, and its Count gives the number shown in the success message.
        List<MatchModel> selectedMatches = Matches.Where(m => m.Expanded).ToList();
        foreach (MatchModel match in selectedMatches)
        {
            if (match.MatchTable == null)
                return;

            try
            {
                // Each match is copied to a freshly generated match id and keeps its source
                // PlayerId.
                await storageFunctions.CopyMatchWithScores(match.MatchTable.MatchId, RandomStringGenerator.Instance.GetMatchId(), match.MatchTable.PlayerId);
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                logger.LogError(exc, "Error calling Api CopyMatchWithScores");
                // The alert runs on the main thread, and Busy is cleared there once it is
                // dismissed.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
                    Busy = false;
                });
                return;
            }
            // Single throws unless exactly one model has this MatchId; collapsing the copied match
            // deselects it.
            Matches.Where(m => m.MatchTable?.MatchId == match.MatchTable.MatchId).Single().Expanded = false;
        }
        await DisplayAlert("Kopiointi", $"Kopiointi onnistui, {selectedMatches.Count} ottelua kopioitu", "Ok");
        // Reloads the list so that the copies appear.
        await GetHistory(PlayerId);
        Busy = false;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();

        string partitionKey = await appInstance.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PartitionKey);
        if (partitionKey == "")
            partitionKey = RandomStringGenerator.Instance.GetPlayerId();

        storageFunctions = appInstance.GetStorageFunctions(partitionKey);
        // Must come after storageFunctions is assigned, because the setter's GetHistory call
        // returns early while it is null.
        PlayerId = partitionKey;
        try
        {
            // The copy button is shown only when the app id has write permission.
            CopySelectedVisible = await storageFunctions.HasWritePermissions(appInstance.AppId);
        }
        catch (Exception exc)
        {
            Crashes.TrackError(exc);
            logger.LogError(exc, "Error calling Api HasWritePermissions");
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
        }
    }

    private void ChangeExpanded()
    {
        // Each MatchModel calls this when its expansion changes.
        if(!Busy) CopySelectedCommand.ChangeCanExecute();
        OnPropertyChanged(nameof(Matches));
    }

    private async Task GetHistory(string otherPartitionKey)
    {
        if (storageFunctions == null)
            return;
        Busy = true;
        // Cleared before fetching, so the list stays empty if retrieval fails.
        Matches.Clear();
        try
        {
            List<TennisPadelApi.Structures.Response.RetrieveMatch> matchTables;
            // The page's own partition reuses storageFunctions, while any other id gets its own
            // storage instance; the range 0 to Int32.MaxValue fetches every match.
            if(otherPartitionKey == storageFunctions.PlayerId)
            {
                matchTables = await storageFunctions.RetrieveMatches(0, Int32.MaxValue);
            }
            else
            {
                IStorageFunctions otherStorage = appInstance.GetStorageFunctions(otherPartitionKey);
                matchTables = await otherStorage.RetrieveMatches(0, Int32.MaxValue);            
            }
            // Conversion uses the translation lookup, turns UTC times into local time and formats
            // with the current UI culture.
            foreach (MatchModel matchModel in MatchModel.ConvertAndSort(matchTables, UIHelper.GetTranslation, (utcTime) => { return utcTime.ToLocalTime(); }, CultureInfo.CurrentUICulture))
            {
                matchModel.ChangeExpanded = ChangeExpanded;
                Matches.Add(matchModel);
            }
            OnPropertyChanged(nameof(Matches));
        }
        catch
        {
            // Any failure ends here, and Busy is cleared after the alert closes.
            await DisplayAlert("Virhe", "Kopiointi epäonnistui", "Ok");
        }
        Busy = false;
    }
}
