// Stand-in for Syncfusion's SfExpander: a header that, when tapped, shows or hides the content.
namespace Syncfusion.Maui.Expander;

public class SfExpander : VerticalStackLayout
{
    private View? header;
    private View? content;

    public SfExpander()
    {
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => IsExpanded = !IsExpanded;
        // The tap is caught on the whole layout, content included, whereas Syncfusion's expander
        // toggles from its header.
        GestureRecognizers.Add(tap);
    }

    public View? Header
    {
        get => header;
        set { header = value; Rebuild(); }
    }

    public View? Content
    {
        get => content;
        set { content = value; Rebuild(); }
    }

    private bool isExpanded;
    public bool IsExpanded
    {
        get => isExpanded;
        set
        {
            isExpanded = value;
            if (content != null) { content.IsVisible = value; }
        }
    }

    private void Rebuild()
    {
        Children.Clear();
        if (header != null) { Children.Add(header); }
        if (content != null)
        {
            content.IsVisible = isExpanded;
            Children.Add(content);
        }
    }
}
