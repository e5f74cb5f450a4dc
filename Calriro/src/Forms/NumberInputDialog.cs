/*
 * Asks for a whole number within a range in a small modal window placed near the mouse pointer.
 * The constructor builds the spin box and buttons. Ask positions the window and returns the value,
 * or null if the user cancels. OK and Cancel carry their own DialogResult, so either one closes
 * the window at once.
 */
namespace Calriro.Forms;

public sealed class NumberInputDialog : Form
{
    private readonly NumericUpDown _input;

    private NumberInputDialog(string title, int min, int max, int value)
    {
        SuspendLayout();
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);

        Text = title;
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        // Manual placement is needed so that the Location set in Ask is used instead of being
        // overridden.
        StartPosition = FormStartPosition.Manual;
        ShowInTaskbar = false;
        MaximizeBox = MinimizeBox = false;
        KeyPreview = true;
        AutoScaleMode = AutoScaleMode.Dpi;

        // The starting value is clamped into range, so value 15 with min 1 and max 10 starts at
        // 10.
        _input = new NumericUpDown
        {
            Minimum = min, Maximum = max, Value = Math.Clamp(value, min, max),
            Location = new System.Drawing.Point(10, 10), Width = 180,
        };
        _input.TextAlign = HorizontalAlignment.Center;
        _input.Font = new System.Drawing.Font("Segoe UI", 11);

        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(34, 36), Size = new System.Drawing.Size(75, 24) };
        var cancel = new Button { Text = "Huỷ", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(115, 36), Size = new System.Drawing.Size(75, 24) };

        Controls.AddRange(new Control[] { _input, ok, cancel });
        AcceptButton = ok;
        CancelButton = cancel;
        ClientSize = new System.Drawing.Size(200, 68);

        // Selecting all the text when the window appears means typing replaces the starting
        // number.
        Shown += (_, _) => _input.Select(0, _input.Text.Length);
        ResumeLayout(false);
        PerformLayout();
    }

    public int Value => (int)_input.Value;

    public static int? Ask(IWin32Window owner, string title, int min, int max, int value)
    {
        using var dlg = new NumberInputDialog(title, min, max, value);
        // Đưa ô nhập lên ngay cạnh con trỏ chuột thay vì giữa màn hình
        var cursor = Cursor.Position;
        // The pointer at (500, 400) puts the window's top-left corner at (480, 370), with the
        // input box just under the pointer.
        dlg.Location = new System.Drawing.Point(cursor.X - 20, cursor.Y - 30);
        return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.Value : null;
    }
}
