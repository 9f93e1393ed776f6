using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using TennisPadelBL;
using TennisPadelBL.ViewModelBase;
#if ANDROID
using Android.Content.PM;
#endif
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace TennisPadel
{
    public partial class LandscapeMatchPage : ContentPage
    {
        readonly MatchPageViewModel viewModel;
        readonly IAppInstance appInstance;
        public Command ReturnCommand { get; set; }
        public string LeftName { get => viewModel.Left.Name1; }
        public string RightName { get => viewModel.Right.Name1; }

        public bool SetsVisible { get => viewModel.SetsVisible; }

        public string LeftSets { get => viewModel.Left.Sets; }
        public string RightSets { get => viewModel.Right.Sets; }
        public string LeftGames { get => viewModel.Left.Games; }
        public string RightGames { get => viewModel.Right.Games; }
        public string LeftPoints { get => viewModel.Left.Points; }
        public string RightPoints { get => viewModel.Right.Points; }
        public string CurrentServer { get => viewModel.CurrentServer; }
        public string CurrentSide { get => viewModel.CurrentSide; }

        private double nameZoom = 32;
        private double setZoom = 64;
        private double gameZoom = 64;
        private double pointZoom = 64;
        private double infoZoom = 32;

        public LandscapeMatchPage(ILoggerFactory loggerFactory)
        {
            InitializeComponent();
            appInstance = AppInstance.GetInstance().Result;
            appInstance.LoggerFactoryDefault = loggerFactory;
            viewModel = new MatchPageViewModel(appInstance, RelayPropertyChanged,false,async(sp) => { await Task.Run(()=>{}); },OnGameEnded);
            ReturnCommand = new Command(Return);
            BindingContext = this;
        }

        #region Zoom

        private void OnGameEnded()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.GoToAsync("//PlayersPage");
            });
        }

        public double NameZoom
        {
            get => nameZoom; 
            set 
            {
                if(nameZoom != value)
                {
                    nameZoom = value;
                    OnPropertyChanged();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await appInstance.LocalStorageDefault.SetDouble(ILocalStorage.DoubleSetting.NameZoom, nameZoom);
                    });
                }
            }
        }
        public double SetZoom
        {
            get => setZoom; 
            set 
            {
                if(setZoom != value)
                {
                    setZoom = value;
                    OnPropertyChanged();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await appInstance.LocalStorageDefault.SetDouble(ILocalStorage.DoubleSetting.SetZoom, setZoom);
                    });
                }
            }
        }
        public double GameZoom
        {
            get => gameZoom; 
            set 
            {
                if(gameZoom != value)
                {
                    gameZoom = value;
                    OnPropertyChanged();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await appInstance.LocalStorageDefault.SetDouble(ILocalStorage.DoubleSetting.GameZoom, gameZoom);
                    });
                }
            }
        }
        public double PointZoom
        {
            get => pointZoom; 
            set 
            {
                if(pointZoom != value)
                {
                    pointZoom = value;
                    OnPropertyChanged();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await appInstance.LocalStorageDefault.SetDouble(ILocalStorage.DoubleSetting.PointZoom, pointZoom);
                    });
                }
            }
        }

        public double InfoZoom
        {
            get => infoZoom; 
            set 
            {
                if(infoZoom != value)
                {
                    infoZoom = value;
                    OnPropertyChanged();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await appInstance.LocalStorageDefault.SetDouble(ILocalStorage.DoubleSetting.InfoZoom, infoZoom);
                    });
                }
            }
        }

        #endregion

        void RelayPropertyChanged(string[] propertyNames)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (string propertyName in propertyNames)
                {
                    OnPropertyChanged(propertyName);
                }
            });
        }

        void Return()
        {
            if (Application.Current is not null)
            {
                Application.Current.MainPage = new AppShell();
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.GoToAsync("//MainPage");
                });
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
#if ANDROID
            if (Platform.CurrentActivity is not null)
            {
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Landscape;
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Locked;
            }
#endif
            NameZoom = await appInstance.LocalStorageDefault.GetDouble(ILocalStorage.DoubleSetting.NameZoom);
            SetZoom = await appInstance.LocalStorageDefault.GetDouble(ILocalStorage.DoubleSetting.SetZoom);
            GameZoom = await appInstance.LocalStorageDefault.GetDouble(ILocalStorage.DoubleSetting.GameZoom);
            PointZoom = await appInstance.LocalStorageDefault.GetDouble(ILocalStorage.DoubleSetting.PointZoom);
            InfoZoom = await appInstance.LocalStorageDefault.GetDouble(ILocalStorage.DoubleSetting.InfoZoom);
            string playerOnLeft = await appInstance.LocalStorageDefault.GetString(ILocalStorage.StringSetting.PlayerOnLeft);
            viewModel.ShowScreen(playerOnLeft);
            if (await appInstance.LocalStorageDefault.GetBoolean(ILocalStorage.BooleanSetting.KeepScreenOn))
                DeviceDisplay.Current.KeepScreenOn = true;
        }
    }
}
