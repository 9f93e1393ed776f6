// Stand-in for the phone's platform host and screen: gives the app's window and pages a handler
// whose services hold the app's services and the alert dialog, shows the page that the Shell or
// Application.MainPage points at (raising its appearing and the old page's disappearing), and
// answers alerts: yes, or no once after the line `answer no`.
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace TennisPadel.Phone;

public class ScreenHandler : IViewHandler
{
    public ScreenHandler(IMauiContext mauiContext) => MauiContext = mauiContext;
    public IMauiContext MauiContext { get; private set; }
    public object PlatformView { get; } = new();
    public IElement VirtualView { get; private set; }
    IView IViewHandler.VirtualView => VirtualView as IView;
    public bool HasContainer { get; set; }
    public object ContainerView => null;
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args) { }
    public void DisconnectHandler() => VirtualView = null;
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => new(widthConstraint, heightConstraint);
    public void PlatformArrange(Rect frame) { }
}

/// <summary>The app's services plus the phone's alert dialog.</summary>
public class PhoneServices : IServiceProvider, IKeyedServiceProvider
{
    private const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    private readonly IServiceProvider app;
    private readonly Func<Page, AlertArguments, Task<bool>> alert;

    public PhoneServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert)
    {
        this.app = app;
        this.alert = alert;
    }

    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        AlertKey.Equals(serviceKey) ? alert : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
}

public class Screen
{
    private readonly IMauiContext context;
    private Window window;
    private Shell shell;
    private bool answerNo;

    public Screen(IServiceProvider appServices)
    {
        context = new MauiContext(new PhoneServices(appServices, Alert));
    }

    public Page Shown { get; private set; }
    public bool Sideways { get; private set; }
    public Shell Shell => shell;
    public bool HasFlyout => window?.Page is Shell;

    public void AnswerNextAlert(bool yes) => answerNo = !yes;

    private Task<bool> Alert(Page page, AlertArguments args)
    {
        Console.WriteLine($"ALERT: {args.Title}: {args.Message}");
        if (args.Accept == null) { return Task.FromResult(true); }
        bool answer = !answerNo;
        answerNo = false;
        Console.WriteLine("ANSWER: " + (answer ? args.Accept : args.Cancel));
        return Task.FromResult(answer);
    }

    /// <summary>Opens the app's window, as the platform does when the app starts.</summary>
    public void Open(Application app)
    {
        app.ChildAdded += (_, e) =>
        {
            if (e.Element is Window w) { w.Handler ??= new ScreenHandler(context); }
        };
        window = (Window)((IApplication)app).CreateWindow(null);
        window.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Window.Page)) { ShowCurrent(); }
        };
        ShowCurrent();
        // The Shell navigates on its own (the app's GoToAsync calls); the screen follows it.
        app.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(200), () => { ShowCurrent(); return true; });
    }

    /// <summary>Shows the page that the window's root (a Shell's current item, or a page) points at.</summary>
    public void ShowCurrent()
    {
        var root = window?.Page;
        if (root == null) { return; }
        root.Handler ??= new ScreenHandler(context);
        if (root is Shell s)
        {
            shell = s;
            if (s.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            {
                Show(content.GetOrCreateContent());
            }
        }
        else
        {
            Show(root);
        }
    }

    private void Show(Page page)
    {
        if (page == null || page == Shown) { return; }
        var old = Shown;
        Shown = page;
        page.Handler ??= new ScreenHandler(context);
        Console.WriteLine($"PAGE: {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $" ({page.Title})"));
        old?.SendDisappearing();
        page.SendAppearing();
        Arrange();
    }

    public void Turn()
    {
        Sideways = !Sideways;
        Console.WriteLine(Sideways ? "TURNED: sideways" : "TURNED: upright");
        Arrange();
    }

    private void Arrange()
    {
        var size = Sideways ? new Size(873, 393) : new Size(393, 873);
        ((IView)Shown)?.Arrange(new Rect(Point.Zero, size));
    }
}

/// <summary>The phone's named font sizes (FontSize="Large" in the XAML).</summary>
public class PhoneFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 96,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
