using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>A NumericUpDown whose mouse wheel steps by one increment per notch.</summary>
[DesignerCategory("Code")]
public class SingleStepNumericUpDown : NumericUpDown
{
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        var step = e.Delta > 0 ? Increment : -Increment;
        Value = Math.Max(Minimum, Math.Min(Maximum, Value + step));
        if (e is HandledMouseEventArgs handled) handled.Handled = true;
    }
}
