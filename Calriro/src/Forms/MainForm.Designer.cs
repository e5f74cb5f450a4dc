using System.ComponentModel;
using Calriro.Controls;
using Calriro.Properties;

namespace Calriro.Forms;

public partial class MainForm
{
    private IContainer? components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
            _romUpdateTimer.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        pnlHeader = new Panel();
        flowTools = new FlowLayoutPanel();
        btnNew = new ImageButton();
        btnOpen = new ImageButton();
        btnSave = new ImageButton();
        sep1 = new Label();
        btnConfig = new ImageButton();
        btnDownload = new ImageButton();
        btnReadOut = new ImageButton();
        btnHardwareInfo = new ImageButton();
        btnPlay = new ImageButton();
        sep2 = new Label();
        sliderSpeed = new MobileSlider();
        sliderBrightness = new MobileSlider();
        flowRight = new FlowLayoutPanel();
        btnLibrary = new Button();
        btnInfo = new ImageButton();
        btnSettings = new ImageButton();
        btnDriver = new ImageButton();
        pnlEffects = new Panel();
        effectList = new EffectListView();
        progressRead = new ProgressBar();
        lblEffects = new Label();
        pnlLibrary = new Panel();
        pnlLibraryTop = new Panel();
        scrollLibrary = new ScrollHost();
        flowLibrary = new FlowLayoutPanel();
        mnuLibrary = new ContextMenuStrip(components);
        mnuLibRemove = new ToolStripMenuItem();
        mnuLibAddFolder = new ToolStripMenuItem();
        mnuLibImport = new ToolStripMenuItem();
        mnuLibClear = new ToolStripMenuItem();
        cbxLibrary = new DropDownList();
        pnlWorkspace = new ScrollHost();
        flowGroups = new FlowLayoutPanel();
        btnAddGroup = new ImageButton();
        pnlProperties = new PopupCard();
        propertyEditor = new PropertyEditor();
        btnInsertEffect = new Button();
        toolTip = new ToolTip(components);
        pnlHeader.SuspendLayout();
        flowTools.SuspendLayout();
        flowRight.SuspendLayout();
        pnlEffects.SuspendLayout();
        scrollLibrary.SuspendLayout();
        pnlLibrary.SuspendLayout();
        pnlLibraryTop.SuspendLayout();
        mnuLibrary.SuspendLayout();
        pnlWorkspace.SuspendLayout();
        flowGroups.SuspendLayout();
        pnlProperties.SuspendLayout();
        SuspendLayout();
        // 
        // pnlHeader
        // 
        pnlHeader.BackColor = Color.White;
        pnlHeader.Controls.Add(btnLibrary);
        pnlHeader.Controls.Add(flowRight);
        pnlHeader.Controls.Add(flowTools);
        pnlHeader.Dock = DockStyle.Top;
        pnlHeader.Location = new Point(0, 0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Size = new Size(1100, 56);
        pnlHeader.TabIndex = 0;
        // 
        // flowTools
        // 
        flowTools.Controls.Add(btnNew);
        flowTools.Controls.Add(btnOpen);
        flowTools.Controls.Add(btnSave);
        flowTools.Controls.Add(sep1);
        flowTools.Controls.Add(btnConfig);
        flowTools.Controls.Add(btnDownload);
        flowTools.Controls.Add(btnReadOut);
        flowTools.Controls.Add(btnHardwareInfo);
        flowTools.Controls.Add(btnPlay);
        flowTools.Controls.Add(sep2);
        flowTools.Controls.Add(sliderSpeed);
        flowTools.Controls.Add(sliderBrightness);
        flowTools.Dock = DockStyle.Fill;
        flowTools.Location = new Point(0, 0);
        flowTools.Name = "flowTools";
        flowTools.Padding = new Padding(6, 3, 0, 0);
        flowTools.Size = new Size(880, 50);
        flowTools.TabIndex = 0;
        flowTools.WrapContents = false;
        // 
        // btnNew
        // 
        btnNew.HoverImage = Resources.NewHover;
        btnNew.Margin = new Padding(2);
        btnNew.Name = "btnNew";
        btnNew.NormalImage = Resources.New;
        btnNew.Size = new Size(40, 40);
        btnNew.TabIndex = 0;
        toolTip.SetToolTip(btnNew, "Tạo chương trình mới\r\nPhím tắt: Ctrl + N");
        btnNew.Click += btnNew_Click;
        // 
        // btnOpen
        // 
        btnOpen.HoverImage = Resources.OpenHover;
        btnOpen.Margin = new Padding(2);
        btnOpen.Name = "btnOpen";
        btnOpen.NormalImage = Resources.Open;
        btnOpen.Size = new Size(40, 40);
        btnOpen.TabIndex = 1;
        toolTip.SetToolTip(btnOpen, "Mở chương trình đã lưu\r\nPhím tắt: Ctrl + O");
        btnOpen.Click += btnOpen_Click;
        // 
        // btnSave
        // 
        btnSave.HoverImage = Resources.SaveHover;
        btnSave.Margin = new Padding(2);
        btnSave.Name = "btnSave";
        btnSave.NormalImage = Resources.Save;
        btnSave.Size = new Size(40, 40);
        btnSave.TabIndex = 2;
        toolTip.SetToolTip(btnSave, "Lưu chương trình đang làm\r\nPhím tắt: Ctrl + S");
        btnSave.Click += btnSave_Click;
        // 
        // sep1
        // 
        sep1.BackColor = Color.Gainsboro;
        sep1.Margin = new Padding(8, 6, 8, 6);
        sep1.Name = "sep1";
        sep1.Size = new Size(1, 32);
        sep1.TabIndex = 3;
        // 
        // btnConfig
        // 
        btnConfig.HoverImage = Resources.ConfigHover;
        btnConfig.Margin = new Padding(2);
        btnConfig.Name = "btnConfig";
        btnConfig.NormalImage = Resources.Config;
        btnConfig.Size = new Size(40, 40);
        btnConfig.TabIndex = 4;
        toolTip.SetToolTip(btnConfig, "Cấu hình mạch (map cổng)");
        btnConfig.Click += btnConfig_Click;
        // 
        // btnDownload
        // 
        btnDownload.Margin = new Padding(2);
        btnDownload.Name = "btnDownload";
        btnDownload.NormalImage = Resources.Download;
        btnDownload.Size = new Size(40, 40);
        btnDownload.TabIndex = 5;
        toolTip.SetToolTip(btnDownload, "Nạp xuống mạch\r\nPhím tắt: T");
        btnDownload.Click += btnDownload_Click;
        // 
        // btnReadOut
        // 
        btnReadOut.HoverImage = Resources.ReadOutHover;
        btnReadOut.Margin = new Padding(2);
        btnReadOut.Name = "btnReadOut";
        btnReadOut.NormalImage = Resources.ReadOut;
        btnReadOut.Size = new Size(40, 40);
        btnReadOut.TabIndex = 6;
        toolTip.SetToolTip(btnReadOut, "Đọc lại chương trình từ mạch");
        btnReadOut.Click += btnReadOut_Click;
        // 
        // btnHardwareInfo
        // 
        btnHardwareInfo.HoverImage = Resources.HardwareInfoHover;
        btnHardwareInfo.Margin = new Padding(2);
        btnHardwareInfo.Name = "btnHardwareInfo";
        btnHardwareInfo.NormalImage = Resources.HardwareInfo;
        btnHardwareInfo.Size = new Size(40, 40);
        btnHardwareInfo.TabIndex = 7;
        toolTip.SetToolTip(btnHardwareInfo, "Thông tin phần cứng");
        btnHardwareInfo.Visible = false;
        btnHardwareInfo.Click += btnHardwareInfo_Click;
        // 
        // btnPlay
        // 
        btnPlay.HoverImage = Resources.PlayHover;
        btnPlay.Margin = new Padding(2);
        btnPlay.Name = "btnPlay";
        btnPlay.NormalImage = Resources.Play;
        btnPlay.Size = new Size(40, 40);
        btnPlay.TabIndex = 8;
        toolTip.SetToolTip(btnPlay, "Xem thử toàn bộ chương trình\r\nPhím tắt: D");
        btnPlay.Click += btnPlay_Click;
        // 
        // sep2
        // 
        sep2.BackColor = Color.Gainsboro;
        sep2.Margin = new Padding(8, 6, 8, 6);
        sep2.Name = "sep2";
        sep2.Size = new Size(1, 32);
        sep2.TabIndex = 9;
        // 
        // sliderSpeed
        // 
        sliderSpeed.DefaultValue = 100;
        sliderSpeed.Font = new Font("Segoe UI Semibold", 8.25F);
        sliderSpeed.Icon = MobileSlider.SliderIcon.Speed;
        sliderSpeed.Margin = new Padding(4, 7, 4, 0);
        sliderSpeed.Maximum = 200;
        sliderSpeed.Minimum = 20;
        sliderSpeed.Name = "sliderSpeed";
        sliderSpeed.Size = new Size(110, 30);
        sliderSpeed.Step = 5;
        sliderSpeed.TabIndex = 10;
        toolTip.SetToolTip(sliderSpeed, "Tốc độ tổng\r\nNhấp / kéo ngang, cuộn chuột hoặc phím mũi tên để thay đổi\r\nNhấp phải để về 100%\r\n(cập nhật ngay xuống mạch nếu đang cắm)");
        sliderSpeed.Value = 100;
        sliderSpeed.ValueChanged += slider_ValueChanged;
        // 
        // sliderBrightness
        // 
        sliderBrightness.DefaultValue = 100;
        sliderBrightness.Font = new Font("Segoe UI Semibold", 8.25F);
        sliderBrightness.Icon = MobileSlider.SliderIcon.Brightness;
        sliderBrightness.Margin = new Padding(4, 7, 4, 0);
        sliderBrightness.Minimum = 20;
        sliderBrightness.Name = "sliderBrightness";
        sliderBrightness.Size = new Size(110, 30);
        sliderBrightness.TabIndex = 11;
        toolTip.SetToolTip(sliderBrightness, "Độ sáng tổng\r\nNhấp / kéo ngang, cuộn chuột hoặc phím mũi tên để thay đổi\r\nNhấp phải để về 100%\r\n(cập nhật ngay xuống mạch nếu đang cắm)");
        sliderBrightness.Value = 100;
        sliderBrightness.ValueChanged += slider_ValueChanged;
        // 
        // flowRight
        // 
        flowRight.AutoSize = true;
        flowRight.Controls.Add(btnInfo);
        flowRight.Controls.Add(btnSettings);
        flowRight.Controls.Add(btnDriver);
        flowRight.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        flowRight.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        flowRight.FlowDirection = FlowDirection.RightToLeft;
        flowRight.Location = new Point(980, 0);
        flowRight.Margin = new Padding(0);
        flowRight.Name = "flowRight";
        flowRight.Padding = new Padding(0, 0, 2, 0);
        flowRight.Size = new Size(120, 27);
        flowRight.TabIndex = 1;
        flowRight.WrapContents = false;
        // 
        // btnLibrary
        // 
        btnLibrary.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        btnLibrary.Location = new Point(1003, 29);
        btnLibrary.Name = "btnLibrary";
        btnLibrary.Size = new Size(96, 26);
        btnLibrary.TabIndex = 5;
        btnLibrary.Text = "Thư viện";
        btnLibrary.UseVisualStyleBackColor = true;
        toolTip.SetToolTip(btnLibrary, "Đóng / mở thư viện hiệu ứng");
        btnLibrary.Click += btnLibrary_Click;
        // 
        // btnInfo
        // 
        btnInfo.HoverImage = Resources.InfoHover;
        btnInfo.Margin = new Padding(1, 1, 1, 0);
        btnInfo.Name = "btnInfo";
        btnInfo.NormalImage = Resources.Info;
        btnInfo.Size = new Size(26, 26);
        btnInfo.TabIndex = 1;
        toolTip.SetToolTip(btnInfo, "Thông tin phần mềm");
        btnInfo.Click += btnInfo_Click;
        // 
        // btnSettings
        // 
        btnSettings.HoverImage = Resources.SettingsHover;
        btnSettings.Margin = new Padding(1, 1, 1, 0);
        btnSettings.Name = "btnSettings";
        btnSettings.NormalImage = Resources.Settings;
        btnSettings.Size = new Size(26, 26);
        btnSettings.TabIndex = 2;
        toolTip.SetToolTip(btnSettings, "Tuỳ chỉnh người dùng");
        btnSettings.Click += btnSettings_Click;
        // 
        // btnDriver
        // 
        btnDriver.Margin = new Padding(1, 1, 1, 0);
        btnDriver.Name = "btnDriver";
        btnDriver.NormalImage = Resources.Driver;
        btnDriver.Size = new Size(26, 26);
        btnDriver.TabIndex = 3;
        toolTip.SetToolTip(btnDriver, "Cài driver cho dây nạp");
        btnDriver.Click += btnDriver_Click;
        // 
        // pnlEffects
        // 
        pnlEffects.BackColor = Color.White;
        pnlEffects.Controls.Add(effectList);
        pnlEffects.Controls.Add(progressRead);
        pnlEffects.Controls.Add(lblEffects);
        pnlEffects.Dock = DockStyle.Left;
        pnlEffects.Location = new Point(0, 50);
        pnlEffects.Name = "pnlEffects";
        pnlEffects.Size = new Size(190, 550);
        pnlEffects.TabIndex = 1;
        // 
        // effectList
        // 
        effectList.Dock = DockStyle.Fill;
        effectList.Font = new Font("Segoe UI", 9F);
        effectList.Location = new Point(0, 28);
        effectList.Name = "effectList";
        effectList.Size = new Size(190, 506);
        effectList.TabIndex = 1;
        effectList.ItemActivated += effectList_ItemActivated;
        effectList.ItemMouseUp += effectList_ItemMouseUp;
        // 
        // progressRead
        // 
        progressRead.Dock = DockStyle.Bottom;
        progressRead.Location = new Point(0, 534);
        progressRead.Name = "progressRead";
        progressRead.Size = new Size(190, 16);
        progressRead.TabIndex = 2;
        toolTip.SetToolTip(progressRead, "Đang đọc lại chương trình từ mạch");
        progressRead.Visible = false;
        // 
        // lblEffects
        // 
        lblEffects.BackColor = Color.WhiteSmoke;
        lblEffects.Dock = DockStyle.Top;
        lblEffects.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
        lblEffects.Location = new Point(0, 0);
        lblEffects.Name = "lblEffects";
        lblEffects.Size = new Size(190, 28);
        lblEffects.TabIndex = 0;
        lblEffects.Text = "Chọn hiệu ứng";
        lblEffects.TextAlign = ContentAlignment.MiddleCenter;
        toolTip.SetToolTip(lblEffects, "Double-click: chèn hiệu ứng vào vùng đang chọn\r\nChuột phải: chỉnh tham số trước khi chèn");
        // 
        // pnlLibrary
        // 
        pnlLibrary.BackColor = Color.LightSlateGray;
        pnlLibrary.Controls.Add(scrollLibrary);
        pnlLibrary.Controls.Add(pnlLibraryTop);
        pnlLibrary.Dock = DockStyle.Right;
        pnlLibrary.Location = new Point(925, 50);
        pnlLibrary.Name = "pnlLibrary";
        pnlLibrary.Size = new Size(175, 550);
        pnlLibrary.TabIndex = 2;
        pnlLibrary.Visible = false;
        // 
        // scrollLibrary
        // 
        scrollLibrary.BackColor = Color.LightSlateGray;
        scrollLibrary.ContextMenuStrip = mnuLibrary;
        scrollLibrary.Controls.Add(flowLibrary);
        scrollLibrary.Dock = DockStyle.Fill;
        scrollLibrary.Location = new Point(0, 23);
        scrollLibrary.Name = "scrollLibrary";
        scrollLibrary.Size = new Size(175, 527);
        scrollLibrary.TabIndex = 1;
        scrollLibrary.ThumbColor = Color.White;
        // 
        // flowLibrary
        // 
        flowLibrary.AutoSize = true;
        flowLibrary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        flowLibrary.ContextMenuStrip = mnuLibrary;
        flowLibrary.FlowDirection = FlowDirection.TopDown;
        flowLibrary.Location = new Point(0, 23);
        flowLibrary.Name = "flowLibrary";
        flowLibrary.Size = new Size(175, 527);
        flowLibrary.TabIndex = 1;
        flowLibrary.WrapContents = false;
        // 
        // mnuLibrary
        // 
        mnuLibrary.Items.AddRange(new ToolStripItem[] { mnuLibRemove, mnuLibAddFolder, mnuLibImport, mnuLibClear });
        mnuLibrary.Name = "mnuLibrary";
        mnuLibrary.Size = new Size(221, 92);
        // 
        // mnuLibRemove
        // 
        mnuLibRemove.Image = Resources.LibRemove;
        mnuLibRemove.Name = "mnuLibRemove";
        mnuLibRemove.Size = new Size(220, 22);
        mnuLibRemove.Text = "Xoá bộ thư viện đang chọn";
        mnuLibRemove.Click += mnuLibRemove_Click;
        // 
        // mnuLibAddFolder
        // 
        mnuLibAddFolder.Image = Resources.LibAddFolder;
        mnuLibAddFolder.Name = "mnuLibAddFolder";
        mnuLibAddFolder.Size = new Size(220, 22);
        mnuLibAddFolder.Text = "Thêm bộ thư viện mới";
        mnuLibAddFolder.Click += mnuLibAddFolder_Click;
        // 
        // mnuLibImport
        // 
        mnuLibImport.Image = Resources.LibImport;
        mnuLibImport.Name = "mnuLibImport";
        mnuLibImport.Size = new Size(220, 22);
        mnuLibImport.Text = "Import vào thư viện hiện tại";
        mnuLibImport.Click += mnuLibImport_Click;
        // 
        // mnuLibClear
        // 
        mnuLibClear.Image = Resources.LibClear;
        mnuLibClear.Name = "mnuLibClear";
        mnuLibClear.Size = new Size(220, 22);
        mnuLibClear.Text = "Xoá toàn bộ hiệu ứng";
        mnuLibClear.ToolTipText = "Xoá toàn bộ hiệu ứng trong thư viện đang chọn";
        mnuLibClear.Click += mnuLibClear_Click;
        // 
        // pnlLibraryTop
        // 
        pnlLibraryTop.Controls.Add(cbxLibrary);
        pnlLibraryTop.Dock = DockStyle.Top;
        pnlLibraryTop.Location = new Point(0, 0);
        pnlLibraryTop.Name = "pnlLibraryTop";
        pnlLibraryTop.Padding = new Padding(0, 0, 4, 0);
        pnlLibraryTop.Size = new Size(175, 23);
        pnlLibraryTop.TabIndex = 0;
        // 
        // cbxLibrary
        // 
        cbxLibrary.Dock = DockStyle.Fill;
        cbxLibrary.Location = new Point(0, 0);
        cbxLibrary.Name = "cbxLibrary";
        cbxLibrary.PlaceholderText = "Chưa có bộ thư viện";
        cbxLibrary.Size = new Size(175, 23);
        cbxLibrary.TabIndex = 0;
        toolTip.SetToolTip(cbxLibrary, "Bộ thư viện hiệu ứng");
        cbxLibrary.SelectedIndexChanged += cbxLibrary_SelectedIndexChanged;
        // 
        // pnlWorkspace
        // 
        pnlWorkspace.Orientation = Orientation.Horizontal;
        pnlWorkspace.Overlay = true;
        pnlWorkspace.ThumbColor = Color.White;
        pnlWorkspace.BackColor = Color.FromArgb(64, 64, 64);
        pnlWorkspace.Controls.Add(flowGroups);
        pnlWorkspace.Dock = DockStyle.Fill;
        pnlWorkspace.Location = new Point(190, 50);
        pnlWorkspace.Name = "pnlWorkspace";
        pnlWorkspace.Size = new Size(735, 550);
        pnlWorkspace.TabIndex = 3;
        pnlWorkspace.Resize += pnlWorkspace_Resize;
        // 
        // flowGroups
        // 
        flowGroups.AutoSize = true;
        flowGroups.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        flowGroups.Controls.Add(btnAddGroup);
        flowGroups.Location = new Point(0, 0);
        flowGroups.Name = "flowGroups";
        flowGroups.Size = new Size(50, 50);
        flowGroups.TabIndex = 0;
        flowGroups.WrapContents = false;
        // 
        // btnAddGroup
        // 
        btnAddGroup.BackColor = Color.FromArgb(64, 64, 64);
        btnAddGroup.HoverBackground = false;
        btnAddGroup.HoverImage = Resources.AddGroupHover;
        btnAddGroup.Margin = new Padding(8);
        btnAddGroup.Name = "btnAddGroup";
        btnAddGroup.NormalImage = Resources.AddGroup;
        btnAddGroup.Size = new Size(40, 40);
        btnAddGroup.TabIndex = 0;
        toolTip.SetToolTip(btnAddGroup, "Thêm nhóm\r\nPhím tắt: Ctrl + G");
        btnAddGroup.Click += btnAddGroup_Click;
        // 
        // pnlProperties
        // 
        pnlProperties.BackColor = Color.White;
        pnlProperties.Controls.Add(propertyEditor);
        pnlProperties.Controls.Add(btnInsertEffect);
        pnlProperties.Location = new Point(150, 100);
        pnlProperties.Name = "pnlProperties";
        pnlProperties.Size = new Size(228, 230);
        pnlProperties.TabIndex = 4;
        pnlProperties.Title = "Thuộc tính hiệu ứng";
        pnlProperties.Visible = false;
        pnlProperties.CloseRequested += pnlProperties_CloseRequested;
        // 
        // propertyEditor
        // 
        propertyEditor.BackColor = Color.White;
        propertyEditor.Dock = DockStyle.Fill;
        propertyEditor.Location = new Point(1, 34);
        propertyEditor.Name = "propertyEditor";
        propertyEditor.Size = new Size(226, 151);
        propertyEditor.TabIndex = 1;
        // 
        // btnInsertEffect
        // 
        btnInsertEffect.BackColor = Color.FromArgb(0, 100, 200);
        btnInsertEffect.Dock = DockStyle.Bottom;
        btnInsertEffect.FlatAppearance.BorderSize = 0;
        btnInsertEffect.FlatAppearance.MouseDownBackColor = Color.FromArgb(0, 82, 165);
        btnInsertEffect.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 112, 222);
        btnInsertEffect.FlatStyle = FlatStyle.Flat;
        btnInsertEffect.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        btnInsertEffect.ForeColor = Color.White;
        btnInsertEffect.Image = Resources.InsertEffect;
        btnInsertEffect.ImageAlign = ContentAlignment.MiddleCenter;
        btnInsertEffect.TextImageRelation = TextImageRelation.ImageBeforeText;
        btnInsertEffect.Location = new Point(1, 185);
        btnInsertEffect.Name = "btnInsertEffect";
        btnInsertEffect.Size = new Size(226, 40);
        btnInsertEffect.TabIndex = 2;
        btnInsertEffect.Text = "Chèn hiệu ứng";
        btnInsertEffect.TextAlign = ContentAlignment.MiddleCenter;
        btnInsertEffect.UseVisualStyleBackColor = false;
        btnInsertEffect.Click += btnInsertEffect_Click;
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(1100, 600);
        Controls.Add(pnlProperties);
        Controls.Add(pnlWorkspace);
        Controls.Add(pnlLibrary);
        Controls.Add(pnlEffects);
        Controls.Add(pnlHeader);
        Icon = Resources.AppIcon;
        KeyPreview = true;
        MinimumSize = new Size(820, 520);
        Name = "MainForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Calriro";
        pnlHeader.ResumeLayout(false);
        pnlHeader.PerformLayout();
        flowTools.ResumeLayout(false);
        flowRight.ResumeLayout(false);
        pnlEffects.ResumeLayout(false);
        scrollLibrary.ResumeLayout(false);
        scrollLibrary.PerformLayout();
        pnlLibrary.ResumeLayout(false);
        pnlLibraryTop.ResumeLayout(false);
        mnuLibrary.ResumeLayout(false);
        pnlWorkspace.ResumeLayout(false);
        pnlWorkspace.PerformLayout();
        flowGroups.ResumeLayout(false);
        pnlProperties.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion

    // --------------------------------------------------- Điều khiển UI

    private Panel pnlHeader;
    private FlowLayoutPanel flowTools;
    private ImageButton btnNew;
    private ImageButton btnOpen;
    private ImageButton btnSave;
    private Label sep1;
    private ImageButton btnConfig;
    private ImageButton btnDownload;
    private ImageButton btnReadOut;
    private ImageButton btnHardwareInfo;
    private ImageButton btnPlay;
    private Label sep2;
    private MobileSlider sliderSpeed;
    private MobileSlider sliderBrightness;
    private FlowLayoutPanel flowRight;   // Info/Settings/driver
    private Button btnLibrary;
    private ImageButton btnInfo;
    private ImageButton btnSettings;
    private ImageButton btnDriver;
    private Panel pnlEffects;
    private EffectListView effectList;
    private ProgressBar progressRead;
    private Label lblEffects;
    private Panel pnlLibrary;
    private Panel pnlLibraryTop;
    private ScrollHost scrollLibrary;
    private FlowLayoutPanel flowLibrary;
    private ContextMenuStrip mnuLibrary;
    private ToolStripMenuItem mnuLibRemove;
    private ToolStripMenuItem mnuLibAddFolder;
    private ToolStripMenuItem mnuLibImport;
    private ToolStripMenuItem mnuLibClear;
    private DropDownList cbxLibrary;
    private ScrollHost pnlWorkspace;
    private FlowLayoutPanel flowGroups;
    private ImageButton btnAddGroup;
    private PopupCard pnlProperties;
    private PropertyEditor propertyEditor;
    private Button btnInsertEffect;
    private ToolTip toolTip;
}
