// Stand-in for Syncfusion's SfSlider: MAUI's Slider (Value two-way, Minimum, Maximum).
namespace Syncfusion.Maui.Sliders;

public class SfSlider : Slider
{
}
