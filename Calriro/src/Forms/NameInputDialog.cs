/*
 * Asks the user for a name in a modal dialog and returns the trimmed text, or null on cancel. OK
 * has no DialogResult of its own, so its click handler checks the name with
 * EffectLibrary.IsValidName. An invalid name shows a warning and leaves the dialog open for
 * another try. Enter runs the same check through AcceptButton, and Escape cancels.
 */
using Calriro.Services;

namespace Calriro.Forms;

public sealed class NameInputDialog : Form
{
    private readonly TextBox _input;

    private NameInputDialog(string title, string prompt)
    {
        SuspendLayout();
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);

        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MaximizeBox = MinimizeBox = false;
        AutoScaleMode = AutoScaleMode.Dpi;

        var label = new Label { Text = prompt, Location = new System.Drawing.Point(12, 12), AutoSize = true };
        _input = new TextBox { Location = new System.Drawing.Point(12, 34), Width = 260 };

        var ok = new Button { Text = "OK", Location = new System.Drawing.Point(116, 66), Size = new System.Drawing.Size(75, 26) };
        var cancel = new Button { Text = "Huỷ", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(197, 66), Size = new System.Drawing.Size(75, 26) };

        // Không khả dụng thì nhắc ngay, không đóng form để người dùng nhập lại
        ok.Click += (_, _) =>
        {
            // The check runs on trimmed text, the same form that Value returns.
            if (!EffectLibrary.IsValidName(_input.Text.Trim()))
                MessageBox.Show(this, "Tên thư viện không khả dụng\nMời nhập lại", "Lỗi",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else
                DialogResult = DialogResult.OK;
        };

        Controls.AddRange(new Control[] { label, _input, ok, cancel });
        AcceptButton = ok;
        CancelButton = cancel;
        ClientSize = new System.Drawing.Size(284, 104);

        ResumeLayout(false);
        PerformLayout();
    }

    public string Value => _input.Text.Trim();

    public static string? Ask(IWin32Window owner, string title, string prompt)
    {
        using var dialog = new NameInputDialog(title, prompt);
        // Value is read after ShowDialog returns and before the using block disposes the dialog.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Value : null;
    }
}
