/*
 * Code-behind exposing Title and LeftScore as bindable properties. The XAML labels bind to these
 * properties through a reference to the view itself. Setting them on the control, or binding them
 * from a page, updates the shown text.
 */
namespace TennisPadel;

public partial class ZoomableScoresView : ContentView
{
    /// <summary>
    /// Both properties default to an empty string and bind two-way unless the binding says
    /// otherwise.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create
    (
        propertyName: nameof(Title),
        returnType: typeof(string),
        declaringType: typeof(ZoomableScoresView),
        defaultValue: "",
        defaultBindingMode: BindingMode.TwoWay
    );

    public static readonly BindableProperty LeftScoreProperty = BindableProperty.Create
    (
        propertyName: nameof(LeftScore),
        returnType: typeof(string),
        declaringType: typeof(ZoomableScoresView),
        defaultValue: "",
        defaultBindingMode: BindingMode.TwoWay
    );

    public string LeftScore
    {
        get => (string)GetValue(LeftScoreProperty);
        set => SetValue(LeftScoreProperty, value);
    }
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ZoomableScoresView()
    {
        InitializeComponent();
    }
}
