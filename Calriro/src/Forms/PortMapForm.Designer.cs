using Calriro.Controls;

namespace Calriro.Forms;

partial class PortMapForm
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null!;

    private FlowLayoutPanel pnlToolbar = null!;
    private Label lblAuto = null!;
    private SingleStepNumericUpDown numAuto = null!;
    private Button btnReset = null!;
    private Button btnReadDevice = null!;
    private Button btnWriteDevice = null!;
    private Button btnSave = null!;
    private Panel pnlTarget = null!;
    private PortMapGrid gridTarget = null!;
    private DataGridView dgvHeader = null!;
    private PortMapGrid gridSource = null!;
    private ToolTip toolTip = null!;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        pnlToolbar = new System.Windows.Forms.FlowLayoutPanel();
        lblAuto = new System.Windows.Forms.Label();
        numAuto = new SingleStepNumericUpDown();
        btnReset = new System.Windows.Forms.Button();
        btnReadDevice = new System.Windows.Forms.Button();
        btnWriteDevice = new System.Windows.Forms.Button();
        btnSave = new System.Windows.Forms.Button();
        pnlTarget = new System.Windows.Forms.Panel();
        gridTarget = new PortMapGrid();
        dgvHeader = new System.Windows.Forms.DataGridView();
        gridSource = new PortMapGrid();
        toolTip = new System.Windows.Forms.ToolTip(components);
        pnlToolbar.SuspendLayout();
        pnlTarget.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dgvHeader).BeginInit();
        SuspendLayout();
        // 
        // pnlToolbar
        // 
        pnlToolbar.Controls.Add(lblAuto);
        pnlToolbar.Controls.Add(numAuto);
        pnlToolbar.Controls.Add(btnReset);
        pnlToolbar.Controls.Add(btnReadDevice);
        pnlToolbar.Controls.Add(btnWriteDevice);
        pnlToolbar.Controls.Add(btnSave);
        pnlToolbar.Dock = System.Windows.Forms.DockStyle.Top;
        pnlToolbar.Location = new System.Drawing.Point(0, 0);
        pnlToolbar.Name = "pnlToolbar";
        pnlToolbar.Padding = new System.Windows.Forms.Padding(6, 6, 6, 0);
        pnlToolbar.Size = new System.Drawing.Size(600, 54);
        pnlToolbar.TabIndex = 0;
        // 
        // lblAuto
        // 
        lblAuto.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        lblAuto.Name = "lblAuto";
        lblAuto.Size = new System.Drawing.Size(88, 40);
        lblAuto.TabIndex = 0;
        lblAuto.Text = "Cổng / kênh";
        lblAuto.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // numAuto
        // 
        numAuto.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
        numAuto.Margin = new System.Windows.Forms.Padding(3, 5, 12, 3);
        numAuto.Maximum = 15;
        numAuto.Minimum = 1;
        numAuto.Name = "numAuto";
        numAuto.Size = new System.Drawing.Size(96, 30);
        numAuto.TabIndex = 1;
        toolTip.SetToolTip(numAuto, "Gán cùng số cổng cho mọi kênh (1 - 15)");
        numAuto.Value = 1;
        numAuto.ValueChanged += numAuto_ValueChanged;
        // 
        // btnReset
        // 
        btnReset.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnReset.Name = "btnReset";
        btnReset.Padding = new System.Windows.Forms.Padding(6, 0, 6, 0);
        btnReset.Size = new System.Drawing.Size(116, 40);
        btnReset.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnReset.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnReset.TabIndex = 2;
        btnReset.Text = "Mặc định";
        toolTip.SetToolTip(btnReset, "Mỗi kênh 1 cổng theo thứ tự");
        btnReset.UseVisualStyleBackColor = true;
        btnReset.Click += btnReset_Click;
        // 
        // btnReadDevice
        // 
        btnReadDevice.Image = Calriro.Properties.Resources.ReadOut;
        btnReadDevice.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnReadDevice.Name = "btnReadDevice";
        btnReadDevice.Padding = new System.Windows.Forms.Padding(4, 0, 6, 0);
        btnReadDevice.Size = new System.Drawing.Size(150, 40);
        btnReadDevice.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnReadDevice.TabIndex = 3;
        btnReadDevice.Text = "Đọc từ mạch";
        btnReadDevice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnReadDevice.UseVisualStyleBackColor = true;
        btnReadDevice.Click += btnReadDevice_Click;
        // 
        // btnWriteDevice
        // 
        btnWriteDevice.Image = Calriro.Properties.Resources.Download;
        btnWriteDevice.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnWriteDevice.Name = "btnWriteDevice";
        btnWriteDevice.Padding = new System.Windows.Forms.Padding(4, 0, 6, 0);
        btnWriteDevice.Size = new System.Drawing.Size(170, 40);
        btnWriteDevice.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnWriteDevice.TabIndex = 4;
        btnWriteDevice.Text = "Ghi xuống mạch";
        btnWriteDevice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnWriteDevice.UseVisualStyleBackColor = true;
        btnWriteDevice.Click += btnWriteDevice_Click;
        // 
        // btnSave
        // 
        btnSave.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        btnSave.Image = Calriro.Properties.Resources.Save;
        btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        btnSave.Name = "btnSave";
        btnSave.Padding = new System.Windows.Forms.Padding(4, 0, 8, 0);
        btnSave.Size = new System.Drawing.Size(100, 40);
        btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnSave.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnSave.TabIndex = 5;
        btnSave.Text = "Lưu";
        btnSave.UseVisualStyleBackColor = true;
        btnSave.Click += btnSave_Click;
        // 
        // pnlTarget
        // 
        pnlTarget.AutoScroll = true;
        pnlTarget.Controls.Add(gridTarget);
        pnlTarget.Controls.Add(dgvHeader);
        pnlTarget.Location = new System.Drawing.Point(12, 62);
        pnlTarget.Name = "pnlTarget";
        pnlTarget.Size = new System.Drawing.Size(300, 440);
        pnlTarget.TabIndex = 1;
        // 
        // gridTarget
        // 
        gridTarget.Location = new System.Drawing.Point(0, 56);
        gridTarget.Name = "gridTarget";
        gridTarget.Size = new System.Drawing.Size(201, 376);
        gridTarget.TabIndex = 1;
        gridTarget.CellDropped += gridTarget_CellDropped;
        // 
        // dgvHeader
        // 
        dgvHeader.AllowUserToAddRows = false;
        dgvHeader.AllowUserToDeleteRows = false;
        dgvHeader.AllowUserToResizeColumns = false;
        dgvHeader.AllowUserToResizeRows = false;
        dgvHeader.BackgroundColor = System.Drawing.Color.AliceBlue;
        dgvHeader.BorderStyle = System.Windows.Forms.BorderStyle.None;
        dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
        dataGridViewCellStyle1.BackColor = System.Drawing.Color.DarkGray;
        dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
        dgvHeader.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
        dgvHeader.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        dgvHeader.EnableHeadersVisualStyles = false;
        dgvHeader.Location = new System.Drawing.Point(0, 0);
        dgvHeader.MultiSelect = false;
        dgvHeader.Name = "dgvHeader";
        dgvHeader.RowHeadersVisible = false;
        dgvHeader.ScrollBars = System.Windows.Forms.ScrollBars.None;
        dgvHeader.Size = new System.Drawing.Size(201, 52);
        dgvHeader.TabIndex = 0;
        toolTip.SetToolTip(dgvHeader, "Số cổng của từng kênh (0 - 15)");
        dgvHeader.CellValueChanged += dgvHeader_CellValueChanged;
        dgvHeader.EditingControlShowing += dgvHeader_EditingControlShowing;
        // 
        // gridSource
        // 
        gridSource.Location = new System.Drawing.Point(330, 104);
        gridSource.Name = "gridSource";
        gridSource.Size = new System.Drawing.Size(176, 426);
        gridSource.TabIndex = 2;
        gridSource.CellDropped += gridSource_CellDropped;
        // 
        // PortMapForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        ClientSize = new System.Drawing.Size(600, 540);
        Controls.Add(gridSource);
        Controls.Add(pnlTarget);
        Controls.Add(pnlToolbar);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Icon = Calriro.Properties.Resources.AppIcon;
        Name = "PortMapForm";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Cấu hình mạch — map cổng";
        pnlToolbar.ResumeLayout(false);
        pnlTarget.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dgvHeader).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
