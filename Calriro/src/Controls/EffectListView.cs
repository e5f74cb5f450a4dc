using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>One entry of the effect list: its number, name, group, accent colour and what it stands for.</summary>
public sealed record EffectListItem(int Number, string Text, string Group, Color Accent, object? Tag)
{
    public override string ToString() => $"{Number}. {Text}";
}

public sealed class EffectListItemEventArgs(EffectListItem item, MouseButtons button, Point location) : EventArgs
{
    public EffectListItem Item { get; } = item;

    public MouseButtons Button { get; } = button;

    /// <summary>Where the pointer was, in the list view's coordinates.</summary>
    public Point Location { get; } = location;
}

/// <summary>
/// The built-in effect list: a search box (Ctrl+F) that filters by name or number, over the list of
/// effects, each marked with its group's accent colour.
/// </summary>
[DesignerCategory("Code")]
public class EffectListView : UserControl
{
    private readonly TextBox _search = new() { Dock = DockStyle.Top };
    private readonly ListBox _list = new()
    {
        Dock = DockStyle.Fill,
        BorderStyle = BorderStyle.None,
        DrawMode = DrawMode.OwnerDrawFixed,
        IntegralHeight = false,
    };
    private List<EffectListItem> _items = new();

    public EffectListView()
    {
        _list.ItemHeight = LogicalToDeviceUnits(22);
        Controls.Add(_list);
        Controls.Add(_search);
        _search.TextChanged += (_, _) => ApplyFilter();
        _list.DrawItem += List_DrawItem;
        _list.MouseUp += (_, e) => Raise(ItemMouseUp, e);
        _list.DoubleClick += (_, _) =>
        {
            if (_list.SelectedItem is EffectListItem item)
                ItemActivated?.Invoke(this, new EffectListItemEventArgs(item, MouseButtons.Left, ToView(_list.PointToClient(Cursor.Position))));
        };
    }

    /// <summary>Raised on a double click on an item.</summary>
    public event EventHandler<EffectListItemEventArgs>? ItemActivated;

    /// <summary>Raised when a mouse button is released over an item.</summary>
    public event EventHandler<EffectListItemEventArgs>? ItemMouseUp;

    public void SetItems(IEnumerable<EffectListItem> items)
    {
        _items = items.ToList();
        ApplyFilter();
    }

    public void FocusSearch()
    {
        _search.Focus();
        _search.SelectAll();
    }

    private void ApplyFilter()
    {
        var filter = _search.Text.Trim();
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (var item in _items)
        {
            if (filter.Length == 0 || item.ToString().IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                _list.Items.Add(item);
        }
        _list.EndUpdate();
    }

    private void Raise(EventHandler<EffectListItemEventArgs>? handler, MouseEventArgs e)
    {
        var index = _list.IndexFromPoint(e.Location);
        if (index < 0 || _list.Items[index] is not EffectListItem item) return;
        // A right click selects the item it lands on, as a left click does.
        _list.SelectedIndex = index;
        handler?.Invoke(this, new EffectListItemEventArgs(item, e.Button, ToView(e.Location)));
    }

    private Point ToView(Point inList) => new(inList.X + _list.Left, inList.Y + _list.Top);

    private void List_DrawItem(object? sender, DrawItemEventArgs e)
    {
        e.DrawBackground();
        if (e.Index < 0 || _list.Items[e.Index] is not EffectListItem item) return;
        using (var accent = new SolidBrush(item.Accent))
            e.Graphics.FillRectangle(accent, e.Bounds.Left, e.Bounds.Top + 2, LogicalToDeviceUnits(4), e.Bounds.Height - 4);
        var text = new Rectangle(e.Bounds.Left + LogicalToDeviceUnits(10), e.Bounds.Top, e.Bounds.Width - LogicalToDeviceUnits(10), e.Bounds.Height);
        TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font ?? Font, text, e.ForeColor,
            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        e.DrawFocusRectangle();
    }
}
