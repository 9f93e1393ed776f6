// Stand-in for Syncfusion's SfButton: MAUI's Button (Text, ImageSource, Command) with ShowIcon.
namespace Syncfusion.Maui.Buttons;

public class SfButton : Button
{
    public static readonly BindableProperty ShowIconProperty =
        BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false);

    public bool ShowIcon
    {
        get => (bool)GetValue(ShowIconProperty);
        set => SetValue(ShowIconProperty, value);
    }
}
