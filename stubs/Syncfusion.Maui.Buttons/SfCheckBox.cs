// Stand-in for Syncfusion's SfCheckBox: MAUI's CheckBox (IsChecked, two-way) with a Text.
namespace Syncfusion.Maui.Buttons;

public class SfCheckBox : CheckBox
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox), "");

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
