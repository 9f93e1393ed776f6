/*
 * Exposes the view model to the XAML as the page's own bindable properties, with the page serving
 * as its own binding context. Some properties pass values straight through, and others combine
 * view model state into panel visibility flags. RelayPropertyChanged takes a batch of changed
 * property names. It re-raises them on the main thread and tells the affected commands to re-check
 * whether they can run. OnAppearing loads the screen and then shows first-time help, and
 * OnDisappearing detaches the invitation-code callback.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.DataGrid;
using Syncfusion.Maui.Inputs;
using TennisPadelBL;
using TennisPadelBL.Model;

namespace TennisPadel;

public partial class PairManagementPage : ContentPage
{
    IAppInstance appInstance;
    TennisPadelBL.ViewModelBase.PairManagementViewModel viewModel;

    public List<PairedPlayer> PairedPlayers { get => viewModel.PairedPlayers; }
    public bool Busy { get => viewModel.Busy; }
    public string ErrorMessage { get => viewModel.ErrorMessage; }
    /// <summary>
    /// Any non-empty message shows the error panel, and the flags below all require an empty
    /// message, so an error hides the list, add and rename panels together.
    /// </summary>
    public bool ErrorVisible { get => viewModel.ErrorMessage != ""; }
    /// <summary>
    /// The list panel shows only when no error is set and neither mode is on. For example, with no
    /// error and AddActive true, only the add panel is visible.
    /// </summary>
    public bool ListAndCommandsVisible { get => viewModel.ErrorMessage == "" && !viewModel.RenameActive && !viewModel.AddActive; }
    public bool RenameActive { get => viewModel.ErrorMessage == "" && viewModel.RenameActive; }
    public string OldPairDescription { get => viewModel.OldPairDescription; }
    public string RenamePairName { get => viewModel.RenamePairName; set => viewModel.RenamePairName = value; }
    public bool AddActive { get => viewModel.ErrorMessage == "" && viewModel.AddActive; }
    public string AddPairName { get => viewModel.AddPairName; set => viewModel.AddPairName = value; }
    public string AddAppId { get => viewModel.AddAppId; set => viewModel.AddAppId = value; }
    public bool AddAppIdSet { get => viewModel.AddAppIdSet; }
    public bool AddAppIdNotSet { get => viewModel.AddAppIdNotSet; }
    public List<string> CodeOptions { get => viewModel.CodeOptions; }
    public string InvitationCode { get => viewModel.InvitationCode; }
    public string SelectedCodeOption { get => viewModel.SelectedCodeOption; set => viewModel.SelectedCodeOption = value; }

    public Command ActivateAddCommand { get; set; }
    public Command AddPairCommand { get; set; }
    public Command AddAppIdResetCommand { get; set; }
    public Command DeactivateAddCommand { get; set; }
    public Command DeleteSelectedCommand { get; set; }
    public Command ActivateRenameForSelectedCommand { get; set; }
    public Command RenamePairCommand { get; set; }
    public Command DeactivateRenameForSelectedCommand { get; set; }
    public Command RefreshCommand { get; set; }
    public Command InstallWearOsCommand { get; set; }
    public PairManagementPage(ILoggerFactory loggerFactory)
    {
        InitializeComponent();
        appInstance = AppInstance.GetInstance().Result;
        appInstance.LoggerFactoryDefault = loggerFactory;
        viewModel = new TennisPadelBL.ViewModelBase.PairManagementViewModel(appInstance, RelayPropertyChanged, NavigateToMain, false);
        ActivateAddCommand = new Command(viewModel.ActivateAdd);
        AddPairCommand = new Command(viewModel.AddPair, () => viewModel.CanAddPair() && !Busy);
        AddAppIdResetCommand = new Command(viewModel.AddAppIdReset);
        DeactivateAddCommand = new Command(viewModel.DeactivateAdd);
        DeleteSelectedCommand = new Command(viewModel.DeleteSelected, CanDeleteSelected);
        ActivateRenameForSelectedCommand = new Command(viewModel.ActivateRenameForSelected, CanActivateRenameForSelected);
        RenamePairCommand = new Command(viewModel.RenamePair, () => viewModel.CanRenamePair() && !Busy);
        DeactivateRenameForSelectedCommand = new Command(viewModel.DeactivateRenameForSelected);
        RefreshCommand = new Command(async () => await viewModel.ShowScreen());
        InstallWearOsCommand = new Command(async () => await Browser.Default.OpenAsync(
            new Uri("https://play.google.com/store/apps/details?id=com.ixlavia.tennispadel"), BrowserLaunchMode.SystemPreferred));
        BindingContext = this;
    }

    /// <summary>
    /// Delete requires at least one selected pair, while CanActivateRenameForSelected requires exactly
    /// one. With two pairs selected, only the first check passes, and both fail while busy.
    /// </summary>
    private bool CanDeleteSelected() => viewModel.SelectedPlayers.Count > 0 && !Busy;
    private bool CanActivateRenameForSelected() => viewModel.SelectedPlayers.Count == 1 && !Busy;

    private void RelayPropertyChanged(string[] propertyNames)
    {
        // Runs binding notifications and CanExecute re-checks on the UI thread, whatever thread
        // the caller is on.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (string propertyName in propertyNames)
            {
                // These three feed the combined visibility flags, so every dependent flag is
                // raised again. Otherwise the panels would keep stale visibility.
                if (propertyName == nameof(ErrorMessage) || propertyName == nameof(RenameActive) || propertyName == nameof(AddActive))
                {
                    OnPropertyChanged(nameof(ErrorVisible));
                    OnPropertyChanged(nameof(ErrorMessage));
                    OnPropertyChanged(nameof(ListAndCommandsVisible));
                    OnPropertyChanged(nameof(RenameActive));
                    OnPropertyChanged(nameof(AddActive));
                }
                else
                {
                    OnPropertyChanged(propertyName);
                }
                // The selection count decides whether delete and rename may run.
                if (propertyName == nameof(viewModel.SelectedPlayers))
                {
                    DeleteSelectedCommand.ChangeCanExecute();
                    ActivateRenameForSelectedCommand.ChangeCanExecute();
                }
                if (propertyName == nameof(RenamePairName))
                {
                    RenamePairCommand.ChangeCanExecute();
                }
                // The add command depends on both the pair name and the app id, so a change to
                // either re-checks it.
                if (propertyName == nameof(AddAppId) || propertyName == nameof(AddPairName))
                {
                    AddPairCommand.ChangeCanExecute();
                }
            }
        });
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // Awaiting the load first makes the help alert appear after the screen data.
        await viewModel.ShowScreen();
        await UIHelper.ShowFirstTimeHelp(appInstance, ILocalStorage.BooleanSetting.PairDevicesPageFirstTime, DisplayAlert);
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Codes received after leaving the page no longer reach its view model.
        appInstance.SignalRHelperDefault.OnCodeReceived = null;
    }
    private void NavigateToMain()
    {
        // The "//" prefix makes an absolute Shell route, which replaces the navigation stack
        // instead of pushing onto it.
        MainThread.BeginInvokeOnMainThread(async () => await Shell.Current.GoToAsync("//MainPage"));
    }
}
