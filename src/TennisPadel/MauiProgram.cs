using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Core.Hosting;
using System.ComponentModel.Design;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.ApplicationInsights;
#if ANDROID
using TennisPadel.Platforms;
#endif

namespace TennisPadel;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{



		// Initialize app center
		AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes));

		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureSyncfusionCore()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
			})
			.Services.AddTransient<Microsoft.Maui.Hosting.IMauiInitializeService, AppInitializer>();



		builder.Logging.AddApplicationInsights(
			configureTelemetryConfiguration: (configuration) =>
			{
				// Add the custom initializer to the TelemetryConfiguration
				configuration.TelemetryInitializers.Add(new AppInitializer());

				// Add the Application Insights Connection String
				configuration.ConnectionString = "InstrumentationKey=<instrumentation-key>;IngestionEndpoint=https://swedencentral-0.in.applicationinsights.azure.com/";

			},
			configureApplicationInsightsLoggerOptions: (options) =>
			{
				// Include scopes in Application Insights logging
				options.IncludeScopes = true;
			});



		builder.Services.AddSingleton<PlayersPage>();
		builder.Services.AddSingleton<ChangePartitionKeyPage>();
		builder.Services.AddSingleton<CopyMatchesPage>();
		builder.Services.AddSingleton<GameSettingsPage>();
		builder.Services.AddSingleton<HistoryEditPage>();
		builder.Services.AddSingleton<InvitationPage>();
		builder.Services.AddSingleton<JoinGamePage>();
		builder.Services.AddSingleton<LandscapeMatchPage>();
		builder.Services.AddSingleton<MainPage>();
		builder.Services.AddSingleton<PlayersPage>();
		builder.Services.AddSingleton<ZoomableScoresView>();
		builder.Services.AddSingleton<PairManagementPage>();

		builder.Services.AddTransient<MainPage>();

#if DEBUG
		builder.Logging.AddDebug();
#endif

        // injection de la classe encapsulant l'api vocale de Android
#if ANDROID
        builder.Services.AddSingleton<ISpeechToText, Platforms.SpeechToTextImplementaion>();
#endif


        return builder.Build();
	}


}
