/*
 * Shows a read-only summary of a device's hardware details in a fixed two-column dialog with one
 * caption per row and a bold value beside it. InitializeComponent builds the table of eight rows
 * and an OK button, and the HardwareInfo constructor fills the value labels. OK is both the accept
 * and cancel button, so Enter and Escape both close the dialog with OK.
 */
using Calriro.Bridge;

namespace Calriro.Forms;

public class HardwareInfoForm : Form
{
    private System.ComponentModel.IContainer? components;
    private TableLayoutPanel table = null!;
    private Label label1 = null!;
    private Label label2 = null!;
    private Label label3 = null!;
    private Label label4 = null!;
    private Label label5 = null!;
    private Label label6 = null!;
    private Label label7 = null!;
    private Label label8 = null!;
    private Label lblChannelMax = null!;
    private Label lblFlashSize = null!;
    private Label lblGroupMax = null!;
    private Label lblLock = null!;
    private Label lblSoftware = null!;
    private Label lblHardware = null!;
    private Label lblFirmware = null!;
    private Label lblRowDelay = null!;
    private Button btnOK = null!;

    public HardwareInfoForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so that the labels exist before any Text is
    /// assigned.
    /// </summary>
    public HardwareInfoForm(HardwareInfo info) : this()
    {
        lblChannelMax.Text = info.ChannelMax.ToString();
        // Used space shows only when the device reports program size: FlashSize 64 with
        // ProgramBytes 20480 gives "64 KB — đã dùng 20.0 KB".
        lblFlashSize.Text = info.ReportsProgramSize
            ? $"{info.FlashSize} KB — đã dùng {info.ProgramBytes / 1024.0:0.0} KB"
            : $"{info.FlashSize} KB";
        lblGroupMax.Text = info.GroupMax.ToString();
        lblLock.Text = info.Locked ? "Đã khoá" : "Mở";
        lblSoftware.Text = $"Calriro V{info.SoftwareCompatible}";
        lblFirmware.Text = info.FirmwareVersion;
        lblHardware.Text = info.HardwareVersion.ToString();
        lblRowDelay.Text = info.SupportsRowDelay ? "Có" : "Không (chạy trễ chung)";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        table = new TableLayoutPanel();
        label1 = new Label();
        label2 = new Label();
        label3 = new Label();
        label4 = new Label();
        label5 = new Label();
        label6 = new Label();
        label7 = new Label();
        label8 = new Label();
        lblChannelMax = new Label();
        lblFlashSize = new Label();
        lblGroupMax = new Label();
        lblLock = new Label();
        lblSoftware = new Label();
        lblHardware = new Label();
        lblFirmware = new Label();
        lblRowDelay = new Label();
        btnOK = new Button();
        table.SuspendLayout();
        SuspendLayout();
        table.ColumnCount = 2;
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        table.Controls.Add(label1, 0, 0);
        table.Controls.Add(lblChannelMax, 1, 0);
        table.Controls.Add(label2, 0, 1);
        table.Controls.Add(lblFlashSize, 1, 1);
        table.Controls.Add(label3, 0, 2);
        table.Controls.Add(lblGroupMax, 1, 2);
        table.Controls.Add(label4, 0, 3);
        table.Controls.Add(lblLock, 1, 3);
        table.Controls.Add(label5, 0, 4);
        table.Controls.Add(lblSoftware, 1, 4);
        table.Controls.Add(label6, 0, 5);
        table.Controls.Add(lblHardware, 1, 5);
        table.Controls.Add(label7, 0, 6);
        table.Controls.Add(lblFirmware, 1, 6);
        table.Controls.Add(label8, 0, 7);
        table.Controls.Add(lblRowDelay, 1, 7);
        table.Dock = DockStyle.Top;
        table.Location = new System.Drawing.Point(10, 10);
        table.Name = "table";
        table.RowCount = 8;
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
        table.Size = new System.Drawing.Size(314, 208);
        table.TabIndex = 0;
        label1.Dock = DockStyle.Fill;
        label1.Text = "Số kênh tối đa";
        label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label2.Dock = DockStyle.Fill;
        label2.Text = "Dung lượng flash";
        label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label3.Dock = DockStyle.Fill;
        label3.Text = "Số nhóm tối đa";
        label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label4.Dock = DockStyle.Fill;
        label4.Text = "Khoá đọc lại";
        label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label5.Dock = DockStyle.Fill;
        label5.Text = "Tương thích phần mềm";
        label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label6.Dock = DockStyle.Fill;
        label6.Text = "Phiên bản phần cứng";
        label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label7.Dock = DockStyle.Fill;
        label7.Text = "Phiên bản firmware";
        label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        label8.Dock = DockStyle.Fill;
        label8.Text = "Trễ riêng từng dòng";
        label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblChannelMax.Dock = DockStyle.Fill;
        lblChannelMax.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblChannelMax.Name = "lblChannelMax";
        lblChannelMax.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblFlashSize.Dock = DockStyle.Fill;
        lblFlashSize.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblFlashSize.Name = "lblFlashSize";
        lblFlashSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblGroupMax.Dock = DockStyle.Fill;
        lblGroupMax.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblGroupMax.Name = "lblGroupMax";
        lblGroupMax.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblLock.Dock = DockStyle.Fill;
        lblLock.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblLock.Name = "lblLock";
        lblLock.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblSoftware.Dock = DockStyle.Fill;
        lblSoftware.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblSoftware.Name = "lblSoftware";
        lblSoftware.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblHardware.Dock = DockStyle.Fill;
        lblHardware.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblHardware.Name = "lblHardware";
        lblHardware.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblFirmware.Dock = DockStyle.Fill;
        lblFirmware.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblFirmware.Name = "lblFirmware";
        lblFirmware.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        lblRowDelay.Dock = DockStyle.Fill;
        lblRowDelay.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        lblRowDelay.Name = "lblRowDelay";
        lblRowDelay.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.DialogResult = DialogResult.OK;
        btnOK.Location = new System.Drawing.Point(239, 228);
        btnOK.Name = "btnOK";
        btnOK.Size = new System.Drawing.Size(85, 28);
        btnOK.TabIndex = 1;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        AcceptButton = btnOK;
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = btnOK;
        ClientSize = new System.Drawing.Size(334, 266);
        Controls.Add(btnOK);
        Controls.Add(table);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "HardwareInfoForm";
        Padding = new Padding(10);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Thông tin phần cứng";
        table.ResumeLayout(false);
        ResumeLayout(false);
    }
}
