/*
 * Uses reflection to build a label-and-editor row for each readable and writable public instance
 * property of type bool, byte or int. The rows are rebuilt every time SelectedObject is set.
 * Properties declared on BuiltInEffect come first, and the rest follow in metadata order. Each
 * editor's change handler writes straight into the selected object through the PropertyInfo,
 * converting back to byte or int as needed.
 */
using System.ComponentModel;
using System.Reflection;
using Calriro.Core.Effects;

namespace Calriro.Controls;

/// <summary>
/// Edits the public properties of <see cref="SelectedObject"/>, one row each: the label from
/// [DisplayName], numbers in a box bounded by [NumericRange] (else by their type), bools as check
/// boxes. [Browsable(false)] properties and read-only ones are left out. Edits are written back at once.
/// </summary>
[DesignerCategory("Code")]
public class PropertyEditor : Panel
{
    private const int LogicalRowHeight = 28;
    private object? _selectedObject;

    public PropertyEditor()
    {
        AutoScroll = true;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object? SelectedObject
    {
        get => _selectedObject;
        set { _selectedObject = value; BuildRows(); }
    }

    /// <summary>The height that shows every row without scrolling.</summary>
    [Browsable(false)]
    public int PreferredContentHeight => EditableProperties().Count() * LogicalToDeviceUnits(LogicalRowHeight) + Padding.Vertical + LogicalToDeviceUnits(6);

    /// <summary>
    /// Browsable is compared with != false, so a property without the attribute still gets a row.
    /// Properties of types other than bool, byte and int are skipped.
    /// </summary>
    private IEnumerable<PropertyInfo> EditableProperties() =>
        _selectedObject is null
            ? []
            : _selectedObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<BrowsableAttribute>()?.Browsable != false)
                .Where(p => p.PropertyType == typeof(bool) || IsNumber(p.PropertyType))
                .OrderBy(p => p.DeclaringType == typeof(BuiltInEffect) ? 0 : 1)
                .ThenBy(p => p.MetadataToken);

    private static bool IsNumber(Type type) => type == typeof(byte) || type == typeof(int);

    private void BuildRows()
    {
        SuspendLayout();
        // The old editors are disposed before clearing, because Controls.Clear only removes
        // controls, and their handlers still refer to the previous object.
        foreach (var control in Controls.Cast<Control>().ToList())
            control.Dispose();
        Controls.Clear();
        var rowHeight = LogicalToDeviceUnits(LogicalRowHeight);
        var labelWidth = LogicalToDeviceUnits(110);
        var y = LogicalToDeviceUnits(3);
        foreach (var property in EditableProperties())
        {
            var label = new Label
            {
                Text = property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? property.Name,
                Location = new Point(LogicalToDeviceUnits(6), y),
                Size = new Size(labelWidth, rowHeight - 4),
                TextAlign = ContentAlignment.MiddleLeft,
            };
            var editor = CreateEditor(property);
            editor.Location = new Point(labelWidth + LogicalToDeviceUnits(8), y + 2);
            // The editor fills the panel up to an 8-pixel right margin, but is never narrower than
            // 60 logical pixels. The right anchor then stretches it as the panel resizes.
            editor.Width = Math.Max(LogicalToDeviceUnits(60), ClientSize.Width - editor.Left - LogicalToDeviceUnits(8));
            editor.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(label);
            Controls.Add(editor);
            y += rowHeight;
        }
        ResumeLayout();
    }

    private Control CreateEditor(PropertyInfo property)
    {
        if (property.PropertyType == typeof(bool))
        {
            var check = new CheckBox { Checked = (bool)property.GetValue(_selectedObject)!, Tag = property };
            check.CheckedChanged += (_, _) => property.SetValue(_selectedObject, check.Checked);
            return check;
        }

        // Without [NumericRange], the box spans the full byte or int range.
        var range = property.GetCustomAttribute<NumericRangeAttribute>();
        var isByte = property.PropertyType == typeof(byte);
        var box = new SingleStepNumericUpDown
        {
            Minimum = range?.Minimum ?? (isByte ? byte.MinValue : int.MinValue),
            Maximum = range?.Maximum ?? (isByte ? byte.MaxValue : int.MaxValue),
            TextAlign = HorizontalAlignment.Center,
            Tag = property,
        };
        var current = Convert.ToDecimal(property.GetValue(_selectedObject));
        // The current value is clamped into the box's range before it is assigned, because
        // NumericUpDown throws when Value is set outside Minimum..Maximum.
        box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, current));
        // The handler is attached after the initial Value is set, so building the row does not
        // write the value back to the object. The check box is built the same way, with Checked
        // set before its handler.
        box.ValueChanged += (_, _) =>
            property.SetValue(_selectedObject, isByte ? (object)(byte)box.Value : (int)box.Value);
        return box;
    }
}
