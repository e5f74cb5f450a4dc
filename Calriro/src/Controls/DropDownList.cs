using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// A drop-down list (ComboBoxStyle.DropDownList) that draws <see cref="PlaceholderText"/> while
/// nothing is selected.
/// </summary>
[DesignerCategory("Code")]
public class DropDownList : ComboBox
{
    public DropDownList()
    {
        DropDownStyle = ComboBoxStyle.DropDownList;
        DrawMode = DrawMode.OwnerDrawFixed;
    }

    [DefaultValue("")]
    public string PlaceholderText { get; set; } = string.Empty;

    /// <summary>True while the list is dropped down.</summary>
    [Browsable(false)]
    public bool IsDropDownOpen { get; private set; }

    protected override void OnDropDown(EventArgs e)
    {
        IsDropDownOpen = true;
        base.OnDropDown(e);
    }

    protected override void OnDropDownClosed(EventArgs e)
    {
        IsDropDownOpen = false;
        base.OnDropDownClosed(e);
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        e.DrawBackground();
        // Index -1 is the edit area with nothing selected.
        var placeholder = e.Index < 0;
        var text = placeholder ? PlaceholderText : GetItemText(Items[e.Index]);
        var color = placeholder ? SystemColors.GrayText : e.ForeColor;
        TextRenderer.DrawText(e.Graphics, text, Font, e.Bounds, color, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        e.DrawFocusRectangle();
        base.OnDrawItem(e);
    }
}
