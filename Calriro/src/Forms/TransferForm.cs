/*
 * A dialog that drives a TransferSession, which sends a TransferPackage over a SerialLink the form
 * owns. The constructor subscribes to the session's events and maps them onto the UI: search start
 * and end toggle the progress bar's indeterminate mode, and the found ports fill the combo box.
 * Progress updates the bar and the percentage, and completion closes the dialog with OK. A port
 * search runs when the form is first shown and again on the T key. Send starts a manual transfer
 * on the chosen port, and closing disposes the session.
 */
using System.ComponentModel;
using Calriro.Controls;
using Calriro.Core.Hardware;
using Calriro.Core.Protocol;
using Calriro.Services;

namespace Calriro.Forms;

public class TransferForm : Form
{
    private readonly TransferSession _session;
    private readonly SerialLink _link = new();
    private IContainer? components;

    public TransferForm() : this(new TransferPackage(Array.Empty<byte[]>(), Array.Empty<byte[]>(), Array.Empty<byte[]>(), Array.Empty<byte[]>()))
    {
    }

    public TransferForm(TransferPackage package)
    {
        InitializeComponent();
        // Passes the constructing thread's SynchronizationContext to the session; the V6 prompt is
        // supplied as a callback the session can call.
        _session = new TransferSession(package, _link, SynchronizationContext.Current)
        {
            ConfirmV6 = ConfirmV6,
        };
        _session.SearchStarted += () => progress.Indeterminate = true;
        _session.SearchEnded += () => progress.Indeterminate = false;
        _session.PortsListed += ports =>
        {
            cbxPort.Items.Clear();
            cbxPort.Items.AddRange(ports);
        };
        _session.PortChanged += port => cbxPort.Text = port;
        _session.Progress += OnProgress;
        _session.Completed += OnCompleted;
        // Each auto-repeat success adds to TransferCount and shows the session's own counter,
        // which is reset separately by double-click.
        _session.AutoCompleted += count =>
        {
            Sounds.PlaySuccess();
            TransferCount++;
            lblAutoCount.Visible = true;
            lblAutoCount.Text = count.ToString();
        };
        _session.Failed += () =>
        {
            Sounds.PlayFail();
            ShowError();
        };
        _session.Message += message => MessageBox.Show(this, message, "Thông báo",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>Số lần đã nạp thành công.</summary>
    public int TransferCount { get; set; }
    /// <summary>
    /// Set true only in OnCompleted and forced back to false on close when auto mode is checked.
    /// </summary>
    public bool Succeeded { get; private set; }
    public HardwareMode HardwareMode => _session.Mode;

    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        await SearchAsync();
    }

    private async Task SearchAsync()
    {
        UseWaitCursor = true;
        try
        {
            await _session.SearchAsync();
        }
        finally
        {
            UseWaitCursor = false;
        }
    }

    /// <summary>
    /// Returns true only when the user picks OK to continue without the unsupported features.
    /// </summary>
    private bool ConfirmV6()
    {
        return MessageBox.Show(this,
            "Bạn đang dùng phiên bản Mạch Calriro V6\n\nPhần cứng V6 không hỗ trợ các thao tác gộp và lặp.\n" +
            "Bạn có chấp nhận bỏ qua chức năng không hỗ trợ để tiếp tục nạp chương trình hiện tại?\n\n" +
            "OK: tiếp tục nạp — Cancel: thoát", "Thông báo",
            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
    }

    /// <summary>
    /// Maximum is kept at least 1 and Value is clamped to it. With sent=3 and total=8 the bar shows
    /// 3/8 and the label "37.50%". With total=0 the label reads "0.00%".
    /// </summary>
    private void OnProgress(int sent, int total)
    {
        if (sent > 0) progress.Indeterminate = false;
        progress.Maximum = Math.Max(1, total);
        progress.Value = Math.Min(sent, progress.Maximum);
        lblStatus.ForeColor = SystemColors.ControlText;
        lblStatus.Text = $"{(total > 0 ? sent * 100f / total : 0):0.00}%";
    }

    private void ShowError()
    {
        lblStatus.ForeColor = Color.FromArgb(192, 0, 0);
        lblStatus.Text = "Lỗi";
    }

    private void OnCompleted(HardwareMode mode)
    {
        Sounds.PlaySuccess();
        Succeeded = true;
        // A Verification run finishes the dialog but is not counted as a transfer.
        if (mode != HardwareMode.Verification) TransferCount++;
        DialogResult = DialogResult.OK;
        Close();
    }

    private async void btnSend_Click(object? sender, EventArgs e)
    {
        // Copied before starting so the session uses the checkbox state at the moment of the
        // click.
        _session.AutoRepeat = chkAuto.Checked;
        await _session.StartManualAsync(cbxPort.Text);
    }

    private void chkAuto_CheckedChanged(object? sender, EventArgs e)
    {
        _session.AutoRepeat = chkAuto.Checked;
    }

    private void lblAutoCount_DoubleClick(object? sender, EventArgs e)
    {
        // Resets only the session's auto counter; TransferCount keeps its value.
        _session.AutoCount = 0;
        lblAutoCount.Text = "0";
    }

    protected override async void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // KeyPreview is true, so these keys reach the form even while a child control has focus.
        if (e.KeyCode == Keys.T)
        {
            await SearchAsync();
        }
        else if (e.KeyCode == Keys.Escape)
        {
            Close();
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        if (chkAuto.Checked) Succeeded = false;
        _session.Dispose();
        base.OnFormClosing(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
            _session.Dispose();
            // Disposed after the session, which was built on top of this link.
            _link.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        components = new Container();
        chkAuto = new CheckBox();
        cbxPort = new DropDownList();
        btnSend = new Button();
        lblAutoCount = new Label();
        lblStatus = new Label();
        progress = new ThinProgressBar();
        toolTip = new ToolTip(components);
        SuspendLayout();

        chkAuto.AutoSize = false;
        chkAuto.Location = new Point(16, 21);
        chkAuto.Name = "chkAuto";
        chkAuto.Size = new Size(16, 16);
        chkAuto.TabIndex = 0;
        chkAuto.UseVisualStyleBackColor = true;
        chkAuto.CheckedChanged += chkAuto_CheckedChanged;

        cbxPort.Location = new Point(38, 16);
        cbxPort.Name = "cbxPort";
        cbxPort.PlaceholderText = "Chọn cổng";
        cbxPort.Size = new Size(110, 25);
        cbxPort.TabIndex = 1;
        cbxPort.TabStop = false;

        btnSend.Location = new Point(158, 15);
        btnSend.Name = "btnSend";
        btnSend.Size = new Size(85, 28);
        btnSend.TabIndex = 2;
        btnSend.Text = "Nạp";
        btnSend.UseVisualStyleBackColor = true;
        btnSend.Click += btnSend_Click;

        lblAutoCount.AutoSize = false;
        lblAutoCount.Font = new Font("Segoe UI", 15F, FontStyle.Bold, GraphicsUnit.Point);
        lblAutoCount.ForeColor = SystemColors.HotTrack;
        lblAutoCount.Location = new Point(258, 16);
        lblAutoCount.Name = "lblAutoCount";
        lblAutoCount.Size = new Size(56, 26);
        lblAutoCount.TabIndex = 3;
        lblAutoCount.Text = "0";
        lblAutoCount.TextAlign = ContentAlignment.MiddleRight;
        lblAutoCount.Visible = false;
        lblAutoCount.DoubleClick += lblAutoCount_DoubleClick;

        lblStatus.AutoSize = false;
        lblStatus.Font = new Font("Segoe UI", 14F, FontStyle.Regular, GraphicsUnit.Point);
        lblStatus.Location = new Point(320, 14);
        lblStatus.Name = "lblStatus";
        lblStatus.Size = new Size(84, 28);
        lblStatus.TabIndex = 4;
        lblStatus.Text = "0%";
        lblStatus.TextAlign = ContentAlignment.MiddleRight;

        progress.BorderColor = Color.Silver;
        progress.ForeColor = Color.Green;
        progress.Location = new Point(16, 58);
        progress.Maximum = 100;
        progress.Name = "progress";
        progress.Size = new Size(388, 12);
        progress.TabIndex = 5;
        progress.TabStop = false;
        progress.Value = 0;

        toolTip.SetToolTip(chkAuto, "Nạp tự động: cắm mạch mới vào là tự nạp");
        toolTip.SetToolTip(cbxPort, "Cổng COM đang dùng");
        toolTip.SetToolTip(btnSend, "Nạp chương trình");
        toolTip.SetToolTip(lblAutoCount, "Số mạch đã nạp — nhấp đúp để đặt lại");

        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = Color.White;
        ClientSize = new Size(420, 88);
        Controls.Add(chkAuto);
        Controls.Add(cbxPort);
        Controls.Add(btnSend);
        Controls.Add(lblAutoCount);
        Controls.Add(lblStatus);
        Controls.Add(progress);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        KeyPreview = true;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "TransferForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Truyền dữ liệu";
        ResumeLayout(false);
        PerformLayout();
    }

    private CheckBox chkAuto;
    private DropDownList cbxPort;
    private Button btnSend;
    private Label lblAutoCount;
    private Label lblStatus;
    private ThinProgressBar progress;
    private ToolTip toolTip;

    #endregion
}
