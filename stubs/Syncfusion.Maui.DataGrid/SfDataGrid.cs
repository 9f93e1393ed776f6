// Stand-in for Syncfusion's SfDataGrid: a header row and one row per item of ItemsSource, built
// from the declared columns. A check box column binds two-way to the row's bool property, so
// ticking a row writes the property back; a text column shows the row's property.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Maui.DataGrid;

public enum AutoGenerateColumnsMode { None, Reset, ResetAll, RetainOld, SmartReset }

public enum ColumnWidthMode { None, Auto, Fill, FitByCell, FitByHeader }

public abstract class DataGridColumn : BindableObject
{
    public string HeaderText { get; set; } = "";
    public string MappingName { get; set; } = "";
    public double MinimumWidth { get; set; } = -1;
    /// <summary>
    /// Syncfusion's grid sizes its columns by ColumnWidthMode; this stub ignores it and applies
    /// MinimumWidth only to text cells.
    /// </summary>
    public ColumnWidthMode ColumnWidthMode { get; set; }

    internal abstract View CreateCell();
}

public class DataGridTextColumn : DataGridColumn
{
    internal override View CreateCell()
    {
        var label = new Label { MinimumWidthRequest = MinimumWidth };
        label.SetBinding(Label.TextProperty, MappingName);
        return label;
    }
}

public class DataGridCheckBoxColumn : DataGridColumn
{
    internal override View CreateCell()
    {
        var checkBox = new CheckBox();
        checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(MappingName, BindingMode.TwoWay));
        return checkBox;
    }
}

public class SfDataGrid : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null,
            propertyChanged: (bindable, _, _) => ((SfDataGrid)bindable).Rebuild());

    private readonly CollectionView rows = new();

    public SfDataGrid()
    {
        Columns.CollectionChanged += (_, _) => Rebuild();
        Content = rows;
    }

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// Syncfusion's grid creates its own columns from the items unless this is None; this stub only
    /// stores the value and never generates columns.
    /// </summary>
    public AutoGenerateColumnsMode AutoGenerateColumnsMode { get; set; }

    public ObservableCollection<DataGridColumn> Columns { get; } = new();

    private void Rebuild()
    {
        var header = new HorizontalStackLayout { Spacing = 10 };
        foreach (var column in Columns)
        {
            header.Children.Add(new Label { Text = column.HeaderText, FontAttributes = FontAttributes.Bold });
        }
        rows.Header = header;
        rows.ItemTemplate = new DataTemplate(() =>
        {
            var row = new HorizontalStackLayout { Spacing = 10 };
            foreach (var column in Columns)
            {
                row.Children.Add(column.CreateCell());
            }
            return row;
        });
        rows.ItemsSource = ItemsSource;
    }
}
