/*
 * A modal dialog that edits four boolean options of an AppConfig and can start a manual update
 * check. The constructor copies the options into the checkboxes. OK writes them back into the same
 * AppConfig instance and sets DialogResult.OK, while Cancel leaves the object unchanged.
 */
using System.ComponentModel;
using Calriro.Controls;
using Calriro.Services;

namespace Calriro.Forms;

public class SettingsForm : Form
{
    private readonly AppConfig _config;
    private IContainer? components;

    public SettingsForm() : this(new AppConfig())
    {
    }

    public SettingsForm(AppConfig config)
    {
        // Must run first, because the checkbox fields are only created inside InitializeComponent.
        InitializeComponent();
        _config = config;
        chkLockReadBack.Checked = config.LockReadBack;
        chkOpenLastWork.Checked = config.OpenLastWork;
        chkShowLibrary.Checked = config.ShowLibrary;
        chkAutoUpdate.Checked = config.AutoUpdate;
    }

    private async void btnCheckUpdate_Click(object? sender, EventArgs e)
    {
        // Disabled for the duration of the await so a second click cannot start an overlapping
        // check.
        btnCheckUpdate.Enabled = false;
        await AutoUpdater.CheckAsync(this, false, null);
        btnCheckUpdate.Enabled = true;
    }

    private void btnOK_Click(object? sender, EventArgs e)
    {
        // AppConfig is changed only here, so cancelling the dialog keeps the caller's settings
        // intact.
        _config.LockReadBack = chkLockReadBack.Checked;
        _config.OpenLastWork = chkOpenLastWork.Checked;
        _config.ShowLibrary = chkShowLibrary.Checked;
        _config.AutoUpdate = chkAutoUpdate.Checked;
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        chkOpenLastWork = new CheckBox();
        chkShowLibrary = new CheckBox();
        chkAutoUpdate = new CheckBox();
        chkLockReadBack = new CheckBox();
        btnCheckUpdate = new Button();
        btnOK = new Button();
        btnCancel = new Button();
        SuspendLayout();

        chkOpenLastWork.AutoSize = true;
        chkOpenLastWork.Location = new Point(16, 16);
        chkOpenLastWork.Name = "chkOpenLastWork";
        chkOpenLastWork.Size = new Size(240, 19);
        chkOpenLastWork.TabIndex = 0;
        chkOpenLastWork.Text = "Mở lại chương trình đang làm lần trước";
        chkOpenLastWork.UseVisualStyleBackColor = true;

        chkShowLibrary.AutoSize = true;
        chkShowLibrary.Location = new Point(16, 44);
        chkShowLibrary.Name = "chkShowLibrary";
        chkShowLibrary.Size = new Size(210, 19);
        chkShowLibrary.TabIndex = 1;
        chkShowLibrary.Text = "Hiện thư viện hiệu ứng khi khởi động";
        chkShowLibrary.UseVisualStyleBackColor = true;

        chkAutoUpdate.AutoSize = true;
        chkAutoUpdate.Location = new Point(16, 72);
        chkAutoUpdate.Name = "chkAutoUpdate";
        chkAutoUpdate.Size = new Size(230, 19);
        chkAutoUpdate.TabIndex = 2;
        chkAutoUpdate.Text = "Tự kiểm tra cập nhật khi khởi động";
        chkAutoUpdate.UseVisualStyleBackColor = true;

        chkLockReadBack.AutoSize = true;
        chkLockReadBack.Location = new Point(16, 100);
        chkLockReadBack.Name = "chkLockReadBack";
        chkLockReadBack.Size = new Size(160, 19);
        chkLockReadBack.TabIndex = 3;
        chkLockReadBack.Text = "Khoá đọc lại chương trình";
        chkLockReadBack.UseVisualStyleBackColor = true;

        btnCheckUpdate.Location = new Point(16, 136);
        btnCheckUpdate.Name = "btnCheckUpdate";
        btnCheckUpdate.Size = new Size(120, 28);
        btnCheckUpdate.TabIndex = 4;
        btnCheckUpdate.Text = "Kiểm tra cập nhật";
        btnCheckUpdate.UseVisualStyleBackColor = true;
        btnCheckUpdate.Click += btnCheckUpdate_Click;

        btnOK.Location = new Point(146, 136);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(85, 28);
        btnOK.TabIndex = 5;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += btnOK_Click;

        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(237, 136);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(85, 28);
        btnCancel.TabIndex = 6;
        btnCancel.Text = "Huỷ";
        btnCancel.UseVisualStyleBackColor = true;

        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = btnCancel;
        ClientSize = new Size(338, 178);
        Controls.Add(btnCancel);
        Controls.Add(btnCheckUpdate);
        Controls.Add(btnOK);
        Controls.Add(chkLockReadBack);
        Controls.Add(chkAutoUpdate);
        Controls.Add(chkShowLibrary);
        Controls.Add(chkOpenLastWork);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SettingsForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Tuỳ chỉnh người dùng";
        ResumeLayout(false);
        PerformLayout();
    }

    private CheckBox chkOpenLastWork;
    private CheckBox chkShowLibrary;
    private CheckBox chkAutoUpdate;
    private CheckBox chkLockReadBack;
    private Button btnCheckUpdate;
    private Button btnOK;
    private Button btnCancel;

    #endregion
}
