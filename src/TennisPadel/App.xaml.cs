/*
 * Registers the Syncfusion license, loads the XAML resources, stores this object in the static
 * AppInstance property and shows AppShell as the main page.
 */
using Syncfusion.Licensing;
using Window = Microsoft.Maui.Controls.Window;

namespace TennisPadel;

public partial class App : Application
{
    public static App AppInstance { get; private set; }

    public App()
    {
        SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

        InitializeComponent();

        AppInstance = this;

        MainPage = new AppShell();
    }
}
