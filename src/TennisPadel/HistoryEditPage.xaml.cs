/*
 * Shows the stored matches and lets the user delete the ones they have expanded. On each
 * appearance the page builds its storage functions from the locally saved partition key, loads
 * every match into Matches, and shows the delete action only when the app has write permission.
 * Each loaded match gets a callback that re-checks whether the delete command can run. Deleting
 * asks for confirmation, removes matches from storage one at a time, and drops each one from the
 * list after it succeeds.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TennisPadelBL;
using TennisPadelBL.Model;
using TennisPadel_ClientServerShared;

namespace TennisPadel;

public partial class HistoryEditPage : ContentPage
{
    IStorageFunctions storageFunctions;
    readonly ILogger logger;
    readonly IAppInstance appInstance;

    /// <summary>
    /// While true, GetHistory is loading: the delete command is disabled and expand toggles are
    /// ignored.
    /// </summary>
    bool busy;
    public bool Busy
    {
        get => busy;
        set
        {
            if (busy != value)
            {
                busy = value;
                OnPropertyChanged(nameof(Busy));
            }
        }
    }
    public Command DeleteSelectedCommand { get; set; }
    public ObservableCollection<MatchModel> Matches { get; set; }
    bool deleteSelectedVisible;
    public bool DeleteSelectedVisible
    {
        get => deleteSelectedVisible;
        set
        {
            if (deleteSelectedVisible != value)
            {
                deleteSelectedVisible = value;
                OnPropertyChanged(nameof(DeleteSelectedVisible));
            }
        }
    }

    public HistoryEditPage(ILoggerFactory loggerFactory, ILogger<HistoryEditPage> logger)
    {
        InitializeComponent();

        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;
        this.logger = logger;

        Matches = new ObservableCollection<MatchModel>();
        // The command does not re-check its enabled state by itself, so ChangeExpanded and
        // DeleteSelected call ChangeCanExecute.
        DeleteSelectedCommand = new Command(DeleteSelected, CanDeleteSelected);

        BindingContext = this;
    }

    /// <summary>
    /// A match counts as selected when it is expanded. For example, two expanded matches out of
    /// five enable the command.
    /// </summary>
    bool CanDeleteSelected()
    {
        if (Busy)
            return false;
        return Matches.Where(m => m.Expanded).Any();
    }
    async void DeleteSelected()
    {
        if (storageFunctions == null)
            return;

        // This copies the selection into a separate list, so removing items from Matches inside
        // the loop does not change what is being iterated.
        var selectedMatches = Matches.Where(m => m.Expanded).ToList();
        if (await DisplayAlert(UIHelper.GetTranslation("TP_Verification"), string.Format(UIHelper.GetTranslation("TP_SureToRemoveXMatches"),  selectedMatches.Count), UIHelper.GetTranslation("TP_Yes"), UIHelper.GetTranslation("TP_No")))
        {
            // If one delete fails, an error is shown and the loop moves on, so that match stays in
            // the list.
            foreach (var matchModel in selectedMatches)
            {
                if (matchModel.MatchTable == null)
                    return;
                try
                {
                    await storageFunctions.DeleteMatch(matchModel.MatchTable.MatchId);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    logger.LogError(ex, "Error deleting match {matchId}", matchModel.MatchTable.MatchId);
                    await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_DeleteGameFailedErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
                    continue;
                }
                // The match is removed from the list only after the storage delete succeeds, and
                // it is found by MatchId.
                Matches.Remove(Matches.Where(m => m.MatchTable.MatchId == matchModel.MatchTable.MatchId).Single());
            }
        }
        // Deleted matches were the expanded ones, so the enabled state must be checked again.
        DeleteSelectedCommand.ChangeCanExecute();

    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // The storage functions are rebuilt on every appearance from the saved partition key.
        var storagePartitionKey = await appInstance.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PartitionKey);
        storageFunctions = appInstance.GetStorageFunctions(storagePartitionKey);

        try
        {
            await GetHistory();
            // This runs only after the history has loaded. If either call throws, the value stays
            // as it was.
            DeleteSelectedVisible = await storageFunctions.HasWritePermissions(appInstance.AppId);
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            logger.LogError(ex, "Error retrieving matches");
            await DisplayAlert(UIHelper.GetTranslation("TP_Error"), UIHelper.GetTranslation("TP_ConnectionErrorMessage"), UIHelper.GetTranslation("TP_Ok"));
        }
    }
    void ChangeExpanded()
    {
        if (Busy)
            return;
        DeleteSelectedCommand.ChangeCanExecute();
    }

    /// <summary>
    /// This is passed to ConvertAndSort as its translation delegate.
    /// </summary>
    public static string GetTranslations(string key)
    {
        return UIHelper.GetTranslation(key);
    }

    async Task GetHistory()
    {
        if (storageFunctions == null)
            return;

        Busy = true;
        // The list is cleared first so that reappearing does not add the same matches twice.
        Matches.Clear();

        try
        {
            // Asking for the range 0 to int.MaxValue returns all stored matches.
            var matches = await storageFunctions.RetrieveMatches(0, int.MaxValue);
            // Match times are converted from UTC to local time and formatted with the current UI
            // culture.
            var matchModels = MatchModel.ConvertAndSort(matches, GetTranslations, utcTime => utcTime.ToLocalTime(), System.Threading.Thread.CurrentThread.CurrentUICulture);
            foreach (var m in matchModels)
            {
                m.ChangeExpanded = ChangeExpanded;
                Matches.Add(m);
            }
            OnPropertyChanged(nameof(Matches));
        }
        finally
        {
            // Busy is reset even when retrieving the matches throws.
            Busy = false;
        }
    }
}
