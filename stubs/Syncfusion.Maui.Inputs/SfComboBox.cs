// Stand-in for Syncfusion's SfComboBox: MAUI's Picker (ItemsSource, SelectedItem two-way) with
// IsClearButtonVisible.
namespace Syncfusion.Maui.Inputs;

public class SfComboBox : Picker
{
    public static readonly BindableProperty IsClearButtonVisibleProperty =
        BindableProperty.Create(nameof(IsClearButtonVisible), typeof(bool), typeof(SfComboBox), true);

    public bool IsClearButtonVisible
    {
        get => (bool)GetValue(IsClearButtonVisibleProperty);
        set => SetValue(IsClearButtonVisibleProperty, value);
    }
}
