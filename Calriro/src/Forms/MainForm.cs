/*
 * Runs the editor's main window: a strip of group editors holds the program, and a catalog list on
 * the left and a sliding library panel on the right add effects and saved groups to whichever
 * editor is active. Every path that reads groups out (save, session, preview, download) first
 * calls CommitGroups, so each editor writes its pending state into its model. A port map is kept
 * only while the total column count is unchanged; any change to the groups drops it. Device work
 * goes through RunDeviceTaskAsync, and the shared _busy flag keeps a download, a read-back, a
 * hardware query and a debounced speed/brightness push from using the port at the same time.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using Calriro.Bridge;
using Calriro.Controls;
using Calriro.Core.Effects;
using Calriro.Core.Hardware;
using Calriro.Core.Models;
using Calriro.Core.Protocol;
using Calriro.Core.Storage;
using Calriro.Services;

namespace Calriro.Forms;

public partial class MainForm : Form
{
    /// <summary>
    /// Parameterless form used when no file is passed on the command line; it defers to the main
    /// constructor with null.
    /// </summary>
    public MainForm() : this(null) { }

    /// <summary>Mở kèm một file dữ liệu khi khởi động.</summary>
    public MainForm(string? fileToOpen)
    {
        InitializeComponent();
        _fileToOpen = fileToOpen;

        // Each tick of the debounce timer pushes the slider values to the board; the push stops
        // the timer itself, so it fires once per burst of slider changes.
        _romUpdateTimer.Tick += async (_, _) => await PushGlobalSettingsAsync();
        _librarySlide.Tick += librarySlide_Tick;
        // Deferred with BeginInvoke so that focus has already moved when the check runs; checked
        // inside Leave, the new focus owner is not settled yet.
        pnlLibrary.Leave += (_, _) => BeginInvoke(HideLibraryIfUnfocused);
        flowRight.SizeChanged += (_, _) => PositionLibraryButton();
        BuildEffectList();
    }

    /// <summary>
    /// The open filter accepts both the current and the .l4u format, while saving only ever writes
    /// the current format.
    /// </summary>
    private const string ProjectOpenFilter = "Dữ liệu Calriro|*.Ledv8;*.l4u";
    private const string ProjectSaveFilter = "Dữ liệu Calriro|*.Ledv8";
    private const int DefaultNewGroupColumns = 8;
    /// <summary>
    /// Debounce window for slider changes before speed and brightness are sent to the board.
    /// </summary>
    private const int RomUpdateDelayMs = 500;
    /// <summary>
    /// Idle gap passed to ReadStreamAsync while the flash is streamed back.
    /// </summary>
    private const int ReadFlashIdleMs = 500;
    private const int LibrarySlideTickMs = 15;

    /// <summary>
    /// Session file in the temp folder, written on close and read on start when OpenLastWork is on.
    /// </summary>
    private static readonly string SessionPath = Path.Combine(Path.GetTempPath(), "ledv8.temp");
    private static readonly string DriverInstallerPath = Path.Combine(AppContext.BaseDirectory, "Calriro Driver.exe");

    private readonly string? _fileToOpen;
    private readonly System.Windows.Forms.Timer _romUpdateTimer = new() { Interval = RomUpdateDelayMs };
    /// <summary>Timer dùng chung cho cả mở lẫn đóng.</summary>
    private readonly System.Windows.Forms.Timer _librarySlide = new() { Interval = LibrarySlideTickMs };
    /// <summary>
    /// Null means "use the default mapping"; it is cleared whenever the total column count can have
    /// changed, so a stale map never reaches the frame builder.
    /// </summary>
    private PortMap? _portMap;
    private GroupEditor? _activeEditor;
    /// <summary>
    /// Full library width, taken once in OnLoad, since the slide animation changes pnlLibrary.Width
    /// and the real width would otherwise be lost.
    /// </summary>
    private int _libraryWidth;
    /// <summary>
    /// _libraryOpen is the state the user asked for; _libraryOpening is the direction the slide
    /// timer is heading. Both are set together in SetLibraryVisible.
    /// </summary>
    private bool _libraryOpen;
    private bool _libraryOpening;
    /// <summary>
    /// Effect type whose parameters are shown in the properties card, used to rebuild it for the
    /// current selection when inserted.
    /// </summary>
    private BuiltInEffectType? _propertiesEffectType;
    /// <summary>
    /// Last effect object shown for each type; CreateEffect copies its properties into new effects
    /// of that type, so edits carry over to later inserts.
    /// </summary>
    private readonly Dictionary<BuiltInEffectType, BuiltInEffect> _effectParameters = new();

    private AppConfig _config = new();
    private UsageCounter _counter = new();
    /// <summary>
    /// True while a transfer or device task owns the serial port; device actions and the settings
    /// push return early while it is set.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Only GroupEditor children count, so btnAddGroup in the same flow panel is skipped; the order
    /// is the on-screen order, which sets the start columns.
    /// </summary>
    private IEnumerable<GroupEditor> Editors => flowGroups.Controls.OfType<GroupEditor>();

    /// <summary>
    /// Built fresh on each read, so a caller that awaits should capture it first.
    /// </summary>
    private GlobalSettings CurrentSettings => new(sliderBrightness.Value, sliderSpeed.Value);

    // ------------------------------------------------------------------ Khởi tạo

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        Text = $"Calriro - V{AppVersion.Display}";

        // The corner buttons float over a Fill-docked flow panel and are placed by hand, so they
        // are placed again whenever the header resizes.
        pnlHeader.Resize += (_, _) => LayoutCornerButtons();
        LayoutCornerButtons();

        // A corrupt config still yields a usable object; it is written straight back so the next
        // start reads a valid file.
        _config = AppSettings.LoadConfig(out var corrupt);
        if (corrupt)
        {
            AppSettings.SaveConfig(_config);     // Khôi phục file lỗi về mặc định.
        }
        _counter = AppSettings.LoadCounter();

        // Must run before SetLibraryVisible, which writes _libraryWidth back into the panel.
        _libraryWidth = pnlLibrary.Width;
        SetLibraryVisible(_config.ShowLibrary, animate: false);
        LoadLibraryCollections();

        // A file given at start-up wins over restoring the last session.
        if (_fileToOpen is not null)
        {
            OpenProjectFile(_fileToOpen);
        }
        else if (_config.OpenLastWork && File.Exists(SessionPath))
        {
            TryRestoreSession();
        }
        // Covers a first run, a failed restore or an empty file: the workspace always starts with
        // at least one group.
        if (!Editors.Any())
        {
            AddGroup();
        }
    }

    private void TryRestoreSession()
    {
        // Read errors fall under IsDataError and only show a toast, so a broken session file never
        // blocks start-up.
        try { LoadGroups(ProjectSerializer.LoadProject(SessionPath)); }
        catch (Exception ex) when (IsDataError(ex)) { Toast.Show("Không thể mở phiên làm việc lần trước", "Thông báo", 30); }
    }

    protected override void OnShown(EventArgs e)
    {
        // Base first so the form is on screen before the update check, which is asked to stay
        // silent.
        base.OnShown(e);
        if (_config.AutoUpdate)
        {
            AutoUpdater.CheckAsync(this, silent: true);
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Base first so that FormClosing handlers can cancel; a cancelled close must not save the
        // session or bump the counter.
        base.OnFormClosing(e);
        if (e.Cancel)
        {
            return;
        }
        try
        {
            if (_config.OpenLastWork)
            {
                // Saves even the group models that are unchanged, since CommitGroups commits every
                // editor.
                ProjectSerializer.SaveProject(SessionPath, CommitGroups());
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Không ghi được phiên làm việc thì cứ đóng.
        }
        // The open counter is raised on each normal close and saved whether or not the session
        // write worked.
        _counter.OpenSoftware++;
        AppSettings.SaveCounter(_counter);
    }

    /// <summary>Lỗi đọc/giải mã dữ liệu.</summary>
    private static bool IsDataError(Exception ex) =>
        ex is IOException or UnauthorizedAccessException or System.Text.Json.JsonException
            or InvalidDataException or IndexOutOfRangeException or ArgumentException
            or InvalidOperationException;

    // ----------------------------------------------------- Nhóm / dữ liệu

    private List<GroupModel> CommitGroups()
    {
        // Commit pushes each editor's pending edits into its Model; the list holds those same
        // model objects, in display order.
        var result = new List<GroupModel>();
        foreach (var editor in Editors)
        {
            editor.Commit();
            result.Add(editor.Model);
        }
        return result;
    }

    /// <summary>
    /// The total column count across all groups is capped at 255.
    /// </summary>
    private void AddGroup()
    {
        // The total column count across all groups is capped at 255.
        var used = Editors.Sum(ed => ed.Model.ColumnCount);
        if (used >= 255)
        {
            Toast.Show("Đã dùng hết 255 cổng", "Thông báo", 20);
            return;
        }
        // New groups take 8 columns or whatever is left: with 250 used, the group gets Math.Min(8,
        // 5) = 5 columns; with 255 used, none is added and a toast is shown.
        var cols = Math.Min(DefaultNewGroupColumns, 255 - used);
        var editor = AddEditor(new GroupModel(cols), null);
        ActivateEditor(editor);
        pnlWorkspace.ScrollToEnd();
    }

    private GroupEditor AddEditor(GroupModel model, byte[]? rowDelays = null)
    {
        // rowDelays is only supplied for groups loaded from the .l4u format.
        var editor = new GroupEditor(model, rowDelays)
        {
            Margin = new Padding(0, 0, LogicalToDeviceUnits(5), 0),
            Height = EditorHeight,
        };
        // Each handler captures its own editor, so the events need not identify the sender.
        editor.RemoveRequested += (_, _) => RemoveEditor(editor);
        editor.ColumnCountChanged += (_, _) => OnGroupColumnsChanged();
        editor.CopyRequested += (_, _) => CopyGroup(editor);
        editor.PasteRequested += (_, _) => PasteGroup(editor);
        editor.SaveRequested += (_, _) => SaveGroupFile(editor);
        editor.OpenRequested += (_, _) => OpenGroupFile(editor);
        editor.GroupActivated += (_, _) => ActivateEditor(editor);

        flowGroups.SuspendLayout();
        flowGroups.Controls.Add(editor);
        // Moves the add button back to the last slot so it always follows the newest group in the
        // flow.
        flowGroups.Controls.SetChildIndex(btnAddGroup, flowGroups.Controls.Count - 1);
        flowGroups.ResumeLayout();
        // Start columns are running sums of column counts. For example, groups of 8, 4 and 8 start
        // at 0, 8 and 12. The new group also changes the total, so the port map is dropped.
        OnGroupColumnsChanged();
        return editor;
    }

    private void RemoveEditor(GroupEditor editor)
    {
        // Clears the active reference first so later inserts and shortcuts do not reach a disposed
        // editor.
        if (ReferenceEquals(_activeEditor, editor))
        {
            _activeEditor = null;
        }
        flowGroups.Controls.Remove(editor);
        editor.Dispose();
        OnGroupColumnsChanged();
    }

    /// <summary>
    /// Leaves the port map and start columns alone; the callers reset those once the new groups are
    /// in.
    /// </summary>
    private void ClearGroups()
    {
        _activeEditor = null;
        flowGroups.SuspendLayout();
        // ToList takes a snapshot, since removing controls while enumerating the live collection
        // would change it underneath the loop.
        foreach (var editor in Editors.ToList())
        {
            flowGroups.Controls.Remove(editor);
            editor.Dispose();
        }
        flowGroups.ResumeLayout();
    }

    /// <summary>
    /// Each AddEditor already renumbers the start columns, and the final UpdateStartColumns covers
    /// the case where groups is empty.
    /// </summary>
    private void LoadGroups(IEnumerable<GroupModel> groups)
    {
        ClearGroups();
        flowGroups.SuspendLayout();
        foreach (var group in groups)
        {
            AddEditor(group);
        }
        flowGroups.ResumeLayout();
        UpdateStartColumns();
    }

    /// <summary>
    /// Only one editor is active at a time: the old one is turned off before the new one is stored.
    /// </summary>
    private void ActivateEditor(GroupEditor editor)
    {
        if (!ReferenceEquals(_activeEditor, editor))
        {
            if (_activeEditor is not null)
            {
                _activeEditor.IsActive = false;
            }
            _activeEditor = editor;
        }
        editor.IsActive = true;
        // Any open properties card is closed when the active group changes.
        pnlProperties.Visible = false;
    }

    /// <summary>
    /// Walks the editors in display order, giving each the running column total before it, then
    /// re-centres the add button.
    /// </summary>
    private void UpdateStartColumns()
    {
        var start = 0;
        foreach (var editor in Editors)
        {
            editor.StartColumn = start;
            start += editor.Model.ColumnCount;
        }
        UpdateAddButton();
    }

    /// <summary>
    /// Any change to column counts invalidates the port map, so it is dropped before the start
    /// columns are recomputed.
    /// </summary>
    private void OnGroupColumnsChanged()
    {
        _portMap = null;
        UpdateStartColumns();
    }

    /// <summary>
    /// Height of the visible workspace area, which each group editor fills.
    /// </summary>
    private int GroupHeight => pnlWorkspace.ViewportSize.Height;

    /// <summary>
    /// Never shorter than 200 logical units: at 144 DPI that is 300 px, so a short window scrolls
    /// rather than squashing the editors.
    /// </summary>
    private int EditorHeight => Math.Max(LogicalToDeviceUnits(200), GroupHeight);

    /// <summary>
    /// Resizes every editor to the new height in one layout pass, then re-centres the add button.
    /// </summary>
    private void pnlWorkspace_Resize(object? sender, EventArgs e)
    {
        var h = EditorHeight;
        flowGroups.SuspendLayout();
        foreach (var editor in Editors)
        {
            editor.Height = h;
        }
        flowGroups.ResumeLayout();
        UpdateAddButton();
    }

    /// <summary>
    /// Centres the add button vertically: with a 550 px viewport and a 40 px button the top margin
    /// is (550 - 40) / 2 = 255, and it never drops below 8 logical units.
    /// </summary>
    private void UpdateAddButton() =>
        btnAddGroup.Margin = new Padding(
            LogicalToDeviceUnits(8),
            Math.Max(LogicalToDeviceUnits(8), (GroupHeight - btnAddGroup.Height) / 2),
            LogicalToDeviceUnits(8),
            0);

    private void btnAddGroup_Click(object? sender, EventArgs e) => AddGroup();

    // --------------------------------------------------- Copy/Paste/Save/Open nhóm

    private void CopyGroup(GroupEditor editor)
    {
        // Commit first so that the copied text includes edits not yet written to the model.
        editor.Commit();
        Clipboard.SetText(ProjectSerializer.SerializeGroup(editor.Model), TextDataFormat.UnicodeText);
        Toast.Show("Đã copy nhóm", "Thông báo", 10);
    }

    private void PasteGroup(GroupEditor editor)
    {
        // Non-text clipboard content is ignored without a message.
        if (!Clipboard.ContainsText())
        {
            return;
        }
        try
        {
            ReplaceGroup(editor, ProjectSerializer.DeserializeGroup(Clipboard.GetText()));
        }
        catch (Exception ex) when (IsDataError(ex))
        {
            Toast.Show("Dữ liệu trong clipboard không phải một nhóm", "Thông báo", 20);
        }
    }

    /// <summary>
    /// The editor keeps its identity and its place; only its model is swapped.
    /// </summary>
    private void ReplaceGroup(GroupEditor editor, GroupModel model)
    {
        editor.LoadModel(model);
        OnGroupColumnsChanged(); // Số cổng đổi → map cổng không còn khớp.
    }

    private void SaveGroupFile(GroupEditor editor)
    {
        using var dlg = new SaveFileDialog { Filter = "Dữ liệu nhóm|*.grd" };
        if (dlg.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        // Committed only after the dialog returns OK, so cancelling leaves the editor untouched.
        editor.Commit();
        try
        {
            File.WriteAllBytes(dlg.FileName, ProjectSerializer.EncodeGroupFile(editor.Model));
            Toast.Show("Lưu file thành công", "Thông báo", 10);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Lưu file thất bại: {ex.Message}", "Lỗi", 20);
        }
    }

    private void OpenGroupFile(GroupEditor editor)
    {
        using var dlg = new OpenFileDialog { Filter = "Dữ liệu nhóm|*.grd" };
        if (dlg.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        // TryLoad returns null instead of throwing, so a null result is the only failure path
        // here.
        var group = EffectLibrary.TryLoad(dlg.FileName);
        if (group is not null)
        {
            ReplaceGroup(editor, group);
        }
        else
        {
            Toast.Show("Không đọc được dữ liệu nhóm", "Lỗi", 20);
        }
    }

    // ------------------------------------------------------------ Menu File

    private void btnNew_Click(object? sender, EventArgs e) => NewProject(ask: true);

    /// <summary>
    /// ask is true for both the button and Ctrl+N; anything but Yes leaves the project alone.
    /// </summary>
    private void NewProject(bool ask)
    {
        if (ask && MessageBox.Show(this, "Tạo mới sẽ xoá toàn bộ dữ liệu.\nBạn có muốn xoá?",
                "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }
        ClearGroups();
        // AddGroup clears the map again through AddEditor; this line also covers the moment
        // between clearing and adding.
        _portMap = null;
        AddGroup();
    }

    private void btnOpen_Click(object? sender, EventArgs e) => OpenProject();

    private void OpenProject()
    {
        using var dlg = new OpenFileDialog { Filter = ProjectOpenFilter };
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            OpenProjectFile(dlg.FileName);
        }
    }

    /// <summary>
    /// The extension picks the reader; the check ignores case, so ".L4U" also goes through the .l4u
    /// reader.
    /// </summary>
    private void OpenProjectFile(string path)
    {
        var v6 = string.Equals(Path.GetExtension(path), ".l4u", StringComparison.OrdinalIgnoreCase);
        try
        {
            if (v6)
            {
                // The .l4u reader returns each group paired with its row delays, which are handed
                // to the editor separately from the model.
                var groups = ProjectSerializer.LoadV6Project(path);
                ClearGroups();
                foreach (var g in groups)
                {
                    AddEditor(g.Group, g.RowDelays);
                }
            }
            else
            {
                LoadGroups(ProjectSerializer.LoadProject(path));
            }
            // A loaded project never reuses the old port map, even when the column total happens
            // to match.
            _portMap = null;
            if (!Editors.Any())
            {
                AddGroup();
            }
        }
        catch (Exception ex) when (IsDataError(ex))
        {
            // Errors from the .l4u reader get a fixed hint about the supported source; other
            // formats show the exception text.
            var message = v6
                ? "Dữ liệu không đọc được.\nHãy đảm bảo dữ liệu được lưu từ bản V6.7.0.0 trở lên"
                : $"Mở file lỗi: {ex.Message}";
            MessageBox.Show(this, message, "Lỗi mở file", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void btnSave_Click(object? sender, EventArgs e) => SaveProject();

    /// <summary>
    /// Only IO and access errors are caught; the groups are committed before the write, so a failed
    /// save still leaves the models current.
    /// </summary>
    private void SaveProject()
    {
        using var dlg = new SaveFileDialog { Filter = ProjectSaveFilter };
        if (dlg.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        try
        {
            ProjectSerializer.SaveProject(dlg.FileName, CommitGroups());
            Toast.Show("Lưu file thành công", "Thông báo", 10);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Lưu file thất bại: {ex.Message}", "Lỗi", 20);
        }
    }

    // ------------------------------------------------------------ Menu Mạch

    private void btnDownload_Click(object? sender, EventArgs e) => Download();

    /// <summary>
    /// Also reached by the T shortcut, so the _busy guard stops a second transfer from starting
    /// while one is running.
    /// </summary>
    private void Download()
    {
        if (_busy)
        {
            return;
        }
        foreach (var editor in Editors)
        {
            // Empty cells are turned into zeros before the commit, so the frame builder never sees
            // null cells.
            editor.ConvertNullToZero();
        }
        var groups = CommitGroups();
        if (groups.Count == 0)
        {
            return;
        }

        // The map may be null, in which case the builder receives null; LockReadBack is passed
        // through as a build option.
        var package = new FrameBuilder(groups, CurrentSettings, _portMap, _config.LockReadBack).BuildAll();
        using var dlg = new TransferForm(package) { TransferCount = _counter.TransferSuccess };
        // The transfer holds the port, so a settings push waits until it is over.
        _busy = true;
        dlg.ShowDialog(this);
        // The counter is taken back and saved even when the transfer failed or was cancelled.
        _busy = false;
        _counter.TransferSuccess = dlg.TransferCount;
        AppSettings.SaveCounter(_counter);
        if (!dlg.Succeeded)
        {
            return;
        }

        // The lock message is left out for HardwareMode.V60 boards, and the toast stays up for 20
        // s instead of 10 s when the lock message is shown.
        var locked = _config.LockReadBack && dlg.HardwareMode != HardwareMode.V60;
        Toast.Show(
            $"Thành công {(dlg.HardwareMode == HardwareMode.V60 ? "( Mạch V6.x ) " : string.Empty)}{(locked ? "\nĐã khoá đọc lại chương trình" : string.Empty)}",
            "Thông báo", locked ? 20 : 10);

        // V8.0 boards ignore per-row delays, so the user is told that the shared delay is used
        // instead.
        if (package.HasRowDelays && dlg.HardwareMode == HardwareMode.V80)
        {
            Toast.Show("Mạch đời này chưa nhận trễ riêng từng dòng\nCác hiệu ứng chạy bằng trễ chung", "Thông báo", 30);
        }
    }

    private void btnPlay_Click(object? sender, EventArgs e) => ShowPreview();

    /// <summary>
    /// Preview needs every group to have at least one effect; a single empty group blocks it.
    /// </summary>
    private void ShowPreview()
    {
        var groups = CommitGroups();
        if (groups.Count == 0 || groups.Any(g => g.Effects.Count == 0))
        {
            Toast.Show("Mọi nhóm cần có dữ liệu trước khi xem thử", "Thông báo", 20);
            return;
        }
        using var dlg = new PreviewForm(groups);
        dlg.ShowDialog(this);
    }

    private void btnConfig_Click(object? sender, EventArgs e)
    {
        // The map is sized by the total column count across all groups.
        var columns = Editors.Sum(ed => ed.Model.ColumnCount);
        if (columns == 0)
        {
            MessageBox.Show(this, "Không có cổng!", "Cấu hình mạch", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Reuses the current map only when its channel count matches: with groups of 8 and 8, a
        // 16-channel map is kept, anything else is replaced by a default 16-channel map.
        var current = _portMap is { ChannelCount: var c } && c == columns
            ? _portMap
            : PortMap.CreateDefault(columns);
        using var dlg = new PortMapForm(current);
        dlg.ShowDialog(this);
        // A null Result means the dialog was closed without saving, so the old map stays.
        if (dlg.Result is { } saved)
        {
            _portMap = saved;
        }
    }

    private async void btnReadOut_Click(object? sender, EventArgs e)
    {
        if (_busy)
        {
            return;
        }
        // The confirmation is skipped when there are no groups, since nothing would be lost.
        if (Editors.Any() && MessageBox.Show(this, "Việc đọc lại sẽ xoá hết dữ liệu hiện tại\nBạn có chắc chắn?",
                "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }

        await RunDeviceTaskAsync(async link =>
        {
            var info = await link.QueryAsync(DeviceCommand.ReadHardwareInfo);
            // Fewer than five bytes back means the board did not answer the info query.
            if (info.Length < 5)
            {
                Toast.Show("Mạch không phản hồi", "Lỗi", 25);
                return;
            }
            // A non-zero byte at index 4 marks the program as read-locked, and reading stops
            // before the flash command is sent.
            if (info[4] != 0)
            {
                Toast.Show("Chương trình bị khoá đọc lại", "Thông báo", 25);
                return;
            }
            // Expected length is 2 bytes plus 1024 per unit given in byte 3, with at least one
            // unit: byte 3 = 4 gives 2 + 4 × 1024 = 4098, and 0 gives 1026.
            var expected = 2 + Math.Max(1, (int)info[3]) * 1024;
            // Progress is created on the UI thread, so reports are marshalled back to it; the
            // value is clamped because ProgressBar throws when Value exceeds Maximum.
            var progress = new Progress<int>(read => progressRead.Value = Math.Min(read, expected));
            // Leftover bytes from the info reply are dropped so they do not get mixed into the
            // flash stream.
            link.DiscardInput();
            link.SendCommand(DeviceCommand.ReadFlash);
            progressRead.Maximum = expected;
            progressRead.Value = 0;
            progressRead.Visible = true;
            byte[] response;
            try
            {
                response = await link.ReadStreamAsync(expected, ReadFlashIdleMs, progress);
            }
            finally
            {
                // The bar is hidden even when the read throws or times out.
                progressRead.Visible = false;
            }
            // Byte 2 of the info reply is passed on as the board's port count for rebuilding the
            // map.
            ApplyReadBack(response, expected, info[2]);
        });
    }

    /// <summary>
    /// A partial response is still decoded; whether it was short only changes the error text.
    /// </summary>
    private void ApplyReadBack(byte[] response, int expected, int portCount)
    {
        ReadBackProgram? read;
        try
        {
            read = ProgramReader.Decode(response);
        }
        catch (ProgramReader.ReadLockedException)
        {
            Toast.Show("Chương trình bị khoá đọc lại", "Thông báo", 25);
            return;
        }
        catch (ProgramReader.BlankFlashException)
        {
            Toast.Show("Mạch chưa có chương trình", "Thông báo", 25);
            return;
        }
        catch (IndexOutOfRangeException)
        {
            // An index error means the data ran out while decoding; it is reported below together
            // with a null result.
            read = null; // Giải mã dở dang — báo lỗi ở dưới.
        }

        if (read is null)
        {
            // A short read shows received/expected byte counts, e.g. 3000/4098; a full-length read
            // that still fails to decode is called invalid.
            var text = response.Length < expected
                ? $"Đọc thiếu dữ liệu ({response.Length}/{expected} byte)"
                : "Dữ liệu đọc về không hợp lệ";
            Toast.Show(text, "Lỗi", 25);
            return;
        }

        // Set silently so ValueChanged does not fire and the values just read are not pushed
        // straight back to the board.
        sliderSpeed.SetValueSilently(read.Settings.SpeedPercent);
        sliderBrightness.SetValueSilently(read.Settings.BrightnessPercent);
        LoadGroups(read.Groups);
        if (!Editors.Any())
        {
            AddGroup();
        }
        // The map is rebuilt from the ROM only when the program reports channels; a zero port
        // count from the info reply falls back to 110.
        _portMap = read.ChannelCount > 0
            ? PortMap.FromRom(read.Rom, 10, read.ChannelCount, portCount > 0 ? portCount : 110)
            : null;
        // UsedBytes is shown in KB with one decimal, e.g. 5120 bytes shows as 5.0.
        Toast.Show($"Đã đọc lại chương trình từ mạch ({read.UsedBytes / 1024.0:0.0} KB)", "Thông báo", 15);
    }

    private async void btnHardwareInfo_Click(object? sender, EventArgs e)
    {
        if (_busy)
        {
            return;
        }
        await RunDeviceTaskAsync(async link =>
        {
            // Parse returns null on a reply it cannot use, and that is reported the same way as no
            // reply.
            var info = HardwareInfo.Parse(await link.QueryAsync(DeviceCommand.ReadHardwareInfo));
            if (info is null)
            {
                Toast.Show("Mạch không phản hồi", "Lỗi", 25);
                return;
            }
            using var dlg = new HardwareInfoForm(info);
            dlg.ShowDialog(this);
        });
    }

    /// <summary>
    /// Restarting the timer on every change means that a drag through many values sends one update,
    /// 500 ms after the last change.
    /// </summary>
    private void slider_ValueChanged(object? sender, EventArgs e)
    {
        _romUpdateTimer.Stop();
        _romUpdateTimer.Start();
    }

    /// <summary>Đẩy tốc độ/độ sáng xuống mạch đang cắm — lặng nếu chưa cắm.</summary>
    private async Task PushGlobalSettingsAsync()
    {
        // Stopped first so that the timer does not keep firing; the next slider change starts it
        // again.
        _romUpdateTimer.Stop();
        if (_busy)
        {
            return; // Đang nạp/đọc — giá trị mới lấy khi nạp hoặc xem thử lần sau.
        }
        // Captured before any await, so the values sent are the ones present when the timer fired.
        var settings = CurrentSettings;
        await RunDeviceTaskAsync(async link =>
        {
            // The packet is CommandSize bytes; only the first four are set and the rest stay zero.
            var packet = new byte[SerialLink.CommandSize];
            packet[0] = 170;
            packet[1] = (byte)DeviceCommand.UpdateSpeedBrightness;
            packet[2] = settings.SpeedByte;
            packet[3] = settings.BrightnessByte;
            link.Write(packet);
            // Keeps the link open briefly after the write, before RunDeviceTaskAsync disposes it.
            await Task.Delay(50);
        }, silentIfNotFound: true);
    }

    /// <summary>
    /// Chạy một thao tác với mạch. *silentIfNotFound* = lặng nếu mạch không cắm.
    /// </summary>
    private async Task RunDeviceTaskAsync(Func<SerialLink, Task> action, bool silentIfNotFound = false)
    {
        // _busy stays set for the device search as well as the action, and the finally block
        // always clears it.
        _busy = true;
        using var link = new SerialLink();
        Cursor = Cursors.WaitCursor;
        try
        {
            // When no device is found, the action is skipped; only the settings push asks for no
            // message in that case.
            if (await link.FindDeviceAsync())
            {
                await action(link);
            }
            else if (!silentIfNotFound)
            {
                Toast.Show("Không thấy mạch", "Lỗi", 25);
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException or UnauthorizedAccessException)
        {
            Toast.Show($"Không thành công: {ex.Message}", "Lỗi", 25);
        }
        finally
        {
            Cursor = Cursors.Default;
            _busy = false;
        }
    }

    // --------------------------------------------------- Thư viện hiệu ứng

    private void BuildEffectList() =>
        effectList.SetItems(EffectCatalog.All.Select(info => new EffectListItem(
            info.Index + 1, info.Name, info.Group, GroupAccent(info.Group), info.Type)));

    /// <summary>Màu theo nhóm hiệu ứng.</summary>
    private static Color GroupAccent(string group) => group switch
    {
        "Dimmer" => Color.FromArgb(0, 122, 255),
        "Sáng dần" => Color.FromArgb(255, 128, 0),
        "Tắt dần" => Color.FromArgb(142, 142, 147),
        "Chạy dồn" => Color.FromArgb(52, 168, 83),
        "Nhấp nháy" => Color.FromArgb(234, 67, 53),
        "Sao băng" => Color.FromArgb(142, 68, 173),
        "Ngẫu nhiên" => Color.FromArgb(175, 130, 40),
        _ => Color.FromArgb(0, 150, 160),
    };

    /// <summary>
    /// Any button other than right, or having no active group, just closes the card; an item
    /// without an effect type tag is ignored.
    /// </summary>
    private void effectList_ItemMouseUp(object? sender, EffectListItemEventArgs e)
    {
        if (e.Item.Tag is not BuiltInEffectType type)
        {
            return;
        }
        if (e.Button != MouseButtons.Right || _activeEditor is null)
        {
            pnlProperties.Visible = false;
            return;
        }
        _propertiesEffectType = type;
        // The effect is sized to the active editor's current selection and stored, so the card and
        // the dictionary hold the same instance.
        var effect = CreateEffect(type, _activeEditor.SelectedColumnCount);
        _effectParameters[type] = effect;
        propertyEditor.SelectedObject = effect;
        pnlProperties.Title = $"{e.Item.Number}. {e.Item.Text}";
        pnlProperties.Accent = GroupAccent(e.Item.Group);
        pnlProperties.Height = PropertiesPanelHeight();

        // Vị trí suy từ vị trí con trỏ rồi kẹp vào cửa sổ.
        var margin = LogicalToDeviceUnits(10);
        // The card is anchored just inside the list's right edge at the cursor's height, converted
        // from list coordinates to form coordinates.
        var anchor = PointToClient(effectList.PointToScreen(new Point(
            effectList.Width - LogicalToDeviceUnits(20), e.Location.Y)));
        // The upper bound is kept at least at margin because Math.Clamp throws when min exceeds
        // max, which would happen in a window narrower than the card.
        var x = Math.Clamp(anchor.X, margin, Math.Max(margin, ClientSize.Width - pnlProperties.Width - margin));
        var y = Math.Min(anchor.Y, ClientSize.Height - pnlProperties.Height - margin);
        // After being moved up to fit above the bottom edge, the card is also kept below the
        // header.
        pnlProperties.Location = new Point(x, Math.Max(pnlHeader.Bottom, y));
        pnlProperties.Visible = true;
        pnlProperties.BringToFront();
    }

    /// <summary>Chiều cao bảng thuộc tính theo nội dung, kẹp vào khoảng trống còn lại.</summary>
    private int PropertiesPanelHeight()
    {
        // Padding plus editor content plus the insert button, capped by the space below the
        // header: e.g. 10 + 151 + 40 = 201 in a 600 px window leaves 600 - 56 - 20 = 524 of room,
        // so 201 is used.
        var chrome = pnlProperties.Padding.Vertical;
        var content = propertyEditor.PreferredContentHeight + btnInsertEffect.Height;
        var room = Math.Max(LogicalToDeviceUnits(160), ClientSize.Height - pnlHeader.Bottom - LogicalToDeviceUnits(20));
        return Math.Min(chrome + content, room);
    }

    private void pnlProperties_CloseRequested(object? sender, EventArgs e) => pnlProperties.Visible = false;

    /// <summary>
    /// Double-click inserts at once with the stored parameters; no card is shown.
    /// </summary>
    private void effectList_ItemActivated(object? sender, EffectListItemEventArgs e)
    {
        pnlProperties.Visible = false;
        if (e.Item.Tag is BuiltInEffectType type && _activeEditor is not null)
        {
            InsertEffect(CreateEffect(type, _activeEditor.SelectedColumnCount));
        }
    }

    private BuiltInEffect CreateEffect(BuiltInEffectType type, int columnCount)
    {
        // A zero selection still builds a one-column effect so the card can show something.
        var effect = EffectCatalog.Create(type, Math.Max(1, columnCount));
        // Giữ lại tham số người dùng vừa chỉnh trong lần mở thuộc tính gần nhất
        // của chính hiệu ứng đó.
        if (_effectParameters.TryGetValue(type, out var saved))
        {
            CopyParameters(saved, effect);
        }
        return effect;
    }

    private void btnInsertEffect_Click(object? sender, EventArgs e)
    {
        // Nothing is inserted when there is no active group, but the card is closed either way.
        if (propertyEditor.SelectedObject is BuiltInEffect effect && _activeEditor is not null)
        {
            // Áp tham số đang chỉnh vào hiệu ứng dựng theo số cột đang chọn.
            if (_propertiesEffectType is { } type && _activeEditor.SelectedColumnCount != 0)
            {
                // With no selection the rebuild is skipped, and InsertEffect then shows its
                // select-a-range hint instead.
                effect = CopyParameters(effect, EffectCatalog.Create(type, _activeEditor.SelectedColumnCount));
            }
            InsertEffect(effect);
        }
        pnlProperties.Visible = false;
    }

    /// <summary>
    /// Copies every public property that has both a getter and a setter, taken from the runtime
    /// type of from, and returns to for chaining.
    /// </summary>
    private static BuiltInEffect CopyParameters(BuiltInEffect from, BuiltInEffect to)
    {
        foreach (var property in from.GetType().GetProperties())
        {
            if (property.CanRead && property.CanWrite)
            {
                property.SetValue(to, property.GetValue(from));
            }
        }
        return to;
    }

    private void InsertEffect(BuiltInEffect effect)
    {
        if (_activeEditor is null)
        {
            return;
        }
        if (_activeEditor.SelectedColumnCount == 0)
        {
            Toast.Show("Chọn vùng cần chèn trên bảng dữ liệu trước", "Thông báo", 20);
            return;
        }
        // A null result from Generate ends the insert without a message.
        var generated = effect.Generate();
        if (generated is null)
        {
            return;
        }
        // The editor returns how many merged-state blocks it had to split at the insert point;
        // zero means no message.
        var detached = _activeEditor.InsertEffect(generated, effect.Delay);
        if (detached > 0)
        {
            Toast.Show(
                detached == 1
                    ? "Vùng chèn nằm trong khối đã ghép trạng thái\nĐã tách khối đó ra"
                    : $"Đã tách {detached} khối ghép trạng thái ở vùng chèn",
                "Thông báo", 20);
        }
    }

    private void btnLibrary_Click(object? sender, EventArgs e) => SetLibraryVisible(!_libraryOpen);

    /// <summary>
    /// Both flags are set together; the tick handler reads _libraryOpening to choose its target
    /// width.
    /// </summary>
    private void SetLibraryVisible(bool visible, bool animate = true)
    {
        _libraryOpen = _libraryOpening = visible;
        if (!animate)
        {
            // Without animation the panel jumps to its full width and the state asked for, and any
            // slide in progress is stopped.
            _librarySlide.Stop();
            pnlLibrary.Width = _libraryWidth;
            pnlLibrary.Visible = visible;
            return;
        }
        if (visible)
        {
            // Hiện từ 1px rồi timer kéo ra.
            if (!pnlLibrary.Visible)
            {
                // Opening from hidden starts at 1 px and grows; opening while it is still closing
                // keeps the current width and turns around.
                pnlLibrary.Width = 1;
            }
            pnlLibrary.Visible = true;
            cbxLibrary.Focus();
        }
        // Closing does not hide at once; the tick handler hides the panel when its width reaches
        // zero.
        _librarySlide.Start(); // đổi chiều giữa chừng: cùng timer, đích mới.
    }

    private void librarySlide_Tick(object? sender, EventArgs e)
    {
        // Each tick covers a third of the gap, at least 8 logical units and never past the target:
        // at 96 DPI opening 1 → 175 goes 59, 97, 123, 140, 151, 159, 167, 175.
        var target = _libraryOpening ? _libraryWidth : 0;
        var step = Math.Max(LogicalToDeviceUnits(8), Math.Abs(target - pnlLibrary.Width) / 3);
        var next = pnlLibrary.Width + Math.Sign(target - pnlLibrary.Width) * Math.Min(step, Math.Abs(target - pnlLibrary.Width));
        pnlLibrary.Width = next;
        if (next != target)
        {
            return;
        }
        _librarySlide.Stop();
        if (!_libraryOpening)
        {
            pnlLibrary.Visible = false;
            // The full width is put back while the panel is hidden, so SetLibraryVisible can read
            // it and start the next opening from 1 px.
            pnlLibrary.Width = _libraryWidth; // lần mở sau có cửa để trượt vào.
        }
    }

    /// <summary>Bấm ra ngoài thư viện là đóng.</summary>
    private void HideLibraryIfUnfocused()
    {
        // Closes only if focus left for another control in this window and no library menu or
        // dropdown is open; focus on the toggle button is left to its own click, which closes it.
        if (_libraryOpen && !pnlLibrary.ContainsFocus && !mnuLibrary.Visible && !cbxLibrary.IsDropDownOpen && ContainsFocus && !btnLibrary.Focused)
        {
            SetLibraryVisible(false);
        }
    }

    private void LoadLibraryCollections(string? select = null)
    {
        // A failed root folder only shows a toast; the list is still rebuilt, most likely empty.
        if (!EffectLibrary.EnsureRoot())
        {
            Toast.Show("Lỗi không tạo được thư mục thư viện", "Lỗi", 20);
        }
        cbxLibrary.BeginUpdate();
        cbxLibrary.Items.Clear();
        foreach (var name in EffectLibrary.GetCollections())
        {
            cbxLibrary.Items.Add(name);
        }
        cbxLibrary.EndUpdate();
        // With no collections the item list is cleared directly, since no selection change will
        // happen.
        if (cbxLibrary.Items.Count == 0)
        {
            RefreshLibraryItems();
            return;
        }
        // Selects the named collection if it is present, otherwise the first; the selection change
        // then reloads the entries.
        var i = select is null ? -1 : cbxLibrary.Items.IndexOf(select);
        cbxLibrary.SelectedIndex = i >= 0 ? i : 0;
    }

    private void cbxLibrary_SelectedIndexChanged(object? sender, EventArgs e) => RefreshLibraryItems();

    private void RefreshLibraryItems()
    {
        flowLibrary.SuspendLayout();
        // Entries are disposed before the clear, since removing controls does not dispose them.
        foreach (var entry in flowLibrary.Controls.OfType<ListEntry>().ToList())
        {
            entry.Dispose();
        }
        flowLibrary.Controls.Clear();
        if (cbxLibrary.SelectedItem is not string name)
        {
            flowLibrary.ResumeLayout();
            return;
        }
        // Entries take the viewport width so they fill the scroll area without overflowing it.
        var width = scrollLibrary.ViewportSize.Width;
        var index = 1;
        foreach (var file in EffectLibrary.GetGroupFiles(name))
        {
            var item = new ListEntry
            {
                Number = index++,
                Text = Path.GetFileNameWithoutExtension(file),
                Payload = file,
                Size = new Size(width, LogicalToDeviceUnits(22)),
                Margin = new Padding(0, 0, 0, 1),
                ContextMenuStrip = mnuLibrary,
            };
            // Mouse-down marks this entry as selected and unmarks every other one.
            item.MouseDown += (_, _) =>
            {
                foreach (var other in flowLibrary.Controls.OfType<ListEntry>())
                {
                    other.Selected = ReferenceEquals(other, item);
                }
            };
            item.Activated += LibraryItem_Activated;
            flowLibrary.Controls.Add(item);
        }
        flowLibrary.ResumeLayout();
    }

    private void LibraryItem_Activated(object? sender, EventArgs e)
    {
        if (sender is not ListEntry { Payload: string file })
        {
            return;
        }
        var group = EffectLibrary.TryLoad(file);
        if (group is null)
        {
            Toast.Show("Lỗi cấu trúc dữ liệu nhóm", "Lỗi", 20);
            return;
        }
        // Same 255-column cap as AddGroup: with 250 in use, an 8-column group (258) is refused.
        if (Editors.Sum(ed => ed.Model.ColumnCount) + group.ColumnCount > 255)
        {
            Toast.Show("Không đủ cổng để thêm nhóm này", "Thông báo", 20);
            return;
        }
        // The added group becomes the active one.
        ActivateEditor(AddEditor(group));
        _portMap = null;
    }

    private string? SelectedCollection => cbxLibrary.SelectedItem as string;

    private void mnuLibRemove_Click(object? sender, EventArgs e)
    {
        if (SelectedCollection is not { } name || MessageBox.Show(this,
                $"Xoá bộ thư viện \"{name}\"?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }
        try
        {
            // false means the collection still holds effects and was not deleted.
            if (!EffectLibrary.DeleteCollection(name))
            {
                Toast.Show("Bộ thư viện còn hiệu ứng — hãy xoá hết hiệu ứng trước", "Thông báo", 30);
                return;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Không thành công: {ex.Message}", "Lỗi", 20);
        }
        // The list is reloaded even after an IO error, so it matches what is on disk.
        LoadLibraryCollections();
    }

    private void mnuLibAddFolder_Click(object? sender, EventArgs e)
    {
        var name = NameInputDialog.Ask(this, "Thêm bộ thư viện", "Tên bộ thư viện");
        if (name is null)
        {
            return;
        }
        // Names are compared without case, so "Led" and "led" count as the same collection.
        if (EffectLibrary.GetCollections().Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            MessageBox.Show(this, "Thư viện đã tồn tại", "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        try
        {
            EffectLibrary.CreateCollection(name);
            // The new collection is selected after the reload.
            LoadLibraryCollections(name);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Không tạo được thư viện: {ex.Message}", "Lỗi", 20);
        }
    }

    private void mnuLibImport_Click(object? sender, EventArgs e)
    {
        if (SelectedCollection is not { } name)
        {
            Toast.Show("Hãy tạo hoặc chọn một bộ thư viện trước", "Thông báo", 20);
            return;
        }
        using var dlg = new OpenFileDialog { Filter = "Dữ liệu nhóm|*.grd", Multiselect = true };
        if (dlg.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }
        try
        {
            // All chosen files go to the selected collection in one call; the list is refreshed
            // even if it fails part way.
            EffectLibrary.Import(name, dlg.FileNames);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Import lỗi: {ex.Message}", "Lỗi", 20);
        }
        RefreshLibraryItems();
    }

    private void mnuLibClear_Click(object? sender, EventArgs e)
    {
        if (SelectedCollection is not { } name || MessageBox.Show(this,
                $"Xoá toàn bộ hiệu ứng trong \"{name}\"?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
            return;
        }
        try
        {
            // The list is refreshed after the attempt whether or not it worked.
            EffectLibrary.ClearCollection(name);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Toast.Show($"Không thành công: {ex.Message}", "Lỗi", 20);
        }
        RefreshLibraryItems();
    }

    // ------------------------------------------------------------ Góc phải

    private void btnInfo_Click(object? sender, EventArgs e)
    {
        MessageBox.Show(this, $"Phiên bản: {AppVersion.Display}\nPowered by Calriro.example", "Thông tin phần mềm",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void btnSettings_Click(object? sender, EventArgs e)
    {
        using var dlg = new SettingsForm(_config);
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            AppSettings.SaveConfig(_config);
        }
    }

    private void btnDriver_Click(object? sender, EventArgs e)
    {
        // Web page opened when the bundled installer is missing.
        const string Fallback = "http://calriro.example/phan-mem-led/";
        if (!File.Exists(DriverInstallerPath))
        {
            MessageBox.Show(this, "Mất chương trình cài đặt driver.\nKiểm tra lại", "Lỗi không thấy file",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            OpenUrl(Fallback);
            return;
        }
        try
        {
            // The runas verb asks Windows for elevation; declining the UAC prompt raises
            // Win32Exception.
            Process.Start(new ProcessStartInfo(DriverInstallerPath) { UseShellExecute = true, Verb = "runas" });
        }
        catch (Win32Exception)
        {
            // Huỷ hộp thoại UAC — không cần nói gì thêm.
        }
    }

    private static void OpenUrl(string url)
    {
        try
        {
            // Shell execute opens the URL with the default handler.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Win32Exception)
        {
            // Không có trình duyệt nào — bỏ qua.
        }
    }

    // ------------------------------------------------------------ Layout nội bộ

    private void LayoutCornerButtons()
    {
        // Right-aligns the corner group; BringToFront keeps it drawn above the Fill-docked tool
        // strip it overlaps.
        flowRight.Location = new Point(pnlHeader.ClientSize.Width - flowRight.Width, 0);
        flowRight.BringToFront();
        PositionLibraryButton();
    }

    /// <summary>Nút Thư viện nằm ngay DƯỚI cụm góc phải, mép cùng hàng nút.</summary>
    private void PositionLibraryButton()
    {
        // Sits 2 logical units below the corner group, with its right edge 1 unit inside that
        // group's right edge.
        btnLibrary.Location = new Point(
            flowRight.Right - btnLibrary.Width - LogicalToDeviceUnits(1),
            flowRight.Bottom + LogicalToDeviceUnits(2));
        btnLibrary.BringToFront();
    }

    // ------------------------------------------------------------ Phím tắt

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // KeyPreview is on, so the form sees keys before the focused control; a key a child
        // already handled is left alone.
        base.OnKeyDown(e);
        if (e.Handled)
        {
            return;
        }
        var handled = true;
        switch (e.KeyData)
        {
            case Keys.G | Keys.Control:
                AddGroup();
                break;
            case Keys.N | Keys.Control:
                NewProject(ask: true);
                break;
            case Keys.S | Keys.Control:
                SaveProject();
                break;
            case Keys.O | Keys.Control:
                OpenProject();
                break;
            // Undo, redo and the single-letter T and D shortcuts are ignored while a text-entry
            // control has focus, so typing is not taken over.
            case Keys.Control | Keys.Z when !IsTyping():
                _activeEditor?.Undo();
                break;
            case Keys.Control | Keys.Y when !IsTyping():
                _activeEditor?.Redo();
                break;
            case Keys.T when !IsTyping():
                Download();
                break;
            case Keys.D when !IsTyping():
                ShowPreview();
                break;
            case Keys.Control | Keys.F:
                effectList.FocusSearch();
                break;
            case Keys.Escape when pnlProperties.Visible:
                pnlProperties.Visible = false;
                break;
            default:
                handled = false;
                break;
        }
        if (handled)
        {
            e.Handled = true;
            // SuppressKeyPress also stops the key from reaching the focused control.
            e.SuppressKeyPress = true;
        }
    }

    /// <summary>
    /// Finds the innermost focused control by following nested ContainerControl.ActiveControl; the
    /// reference check stops the loop on a container that reports itself.
    /// </summary>
    private bool IsTyping()
    {
        var active = ActiveControl;
        while (active is ContainerControl cc && cc.ActiveControl is { } inner && !ReferenceEquals(inner, active))
        {
            active = inner;
        }
        // Editable combo boxes count as typing but DropDownList ones do not, since they take no
        // text.
        return active is TextBoxBase or ComboBox { DropDownStyle: not ComboBoxStyle.DropDownList } or UpDownBase or DataGridView;
    }
}
