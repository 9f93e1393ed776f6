/*
 * Shell subclass whose constructor loads the layout declared in its paired XAML file.
 */
namespace TennisPadel;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
