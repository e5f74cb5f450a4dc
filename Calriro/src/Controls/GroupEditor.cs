/*
 * A WinForms user control that edits one group of effects through two grids bound to a GroupSheet.
 * The cell pane holds per-row channel values, and the timing pane holds a repeat and a delay for
 * each row. Edits in either pane pass through MarkChanged, which stores a snapshot of the sheet in
 * a bounded undo history and sets a dirty flag. The GroupModel's effects are rebuilt from the
 * sheet only when needed: on Commit, on ConvertNullToZero, or on the next preview clock tick,
 * which also feeds the header's demo strip. The two panes and the scroll bar share one first
 * visible row, and a reentrancy flag keeps them in step. Whole-group actions (remove, copy, paste,
 * save, open) are raised as events for the host to handle.
 */
using System.ComponentModel;
using Calriro.Core.Editing;
using Calriro.Core.Models;
using Calriro.Forms;
using Calriro.Launcher;

namespace Calriro.Controls;

public class GroupEditor : UserControl
{
	/// <summary>
	/// Caps StartColumn plus the channel count, the channel spinner's maximum, the timing grid's
	/// value range and the delay clamp in InsertEffect.
	/// </summary>
	public const int MaxTotalColumns = 255;
	/// <summary>
	/// Capacity passed to the undo history, counted in full sheet snapshots.
	/// </summary>
	private const int UndoLimit = 100;

	/// <summary>
	/// Holds whole sheet clones. LoadModel seeds it with the loaded state, and each MarkChanged
	/// pushes the state after an edit.
	/// </summary>
	private readonly UndoHistory<GroupSheet> _history = new(UndoLimit);
	/// <summary>
	/// Placeholders with 8 columns, matching the spinner's default, until LoadModel replaces them.
	/// </summary>
	private GroupModel _model = new(8, true);
	private GroupSheet _sheet = new(8);
	/// <summary>
	/// Set when the sheet has changed since the model's effects were last built; only
	/// RebuildEffects clears it.
	/// </summary>
	private bool _dirty;
	/// <summary>
	/// Set while this code changes values itself, so the numChannels and gridCells change handlers
	/// return early instead of treating the change as a user edit.
	/// </summary>
	private bool _loading;
	/// <summary>
	/// Breaks the feedback loop between the scroll bar and the two grids' FirstVisibleRowChanged
	/// events.
	/// </summary>
	private bool _syncingScroll;
	private bool _active;
	/// <summary>
	/// Preview frame counter passed to GetPlayingRowData; each rebuild resets it to 0, so playback
	/// restarts after an edit.
	/// </summary>
	private int _tick;

	private IContainer? components;
	private Panel pnlHeader = null!;
	private DemoStrip demoStrip = null!;
	private SingleStepNumericUpDown numChannels = null!;
	private Button btnRemove = null!;
	private Panel pnlBody = null!;
	private CellGrid gridCells = null!;
	private MacScrollBar vScroll = null!;
	private CellGrid gridTiming = null!;
	private ContextMenuStrip mnuCells = null!;
	private ToolStripMenuItem mnuPreview = null!;
	private ToolStripMenuItem mnuCopy = null!;
	private ToolStripMenuItem mnuPaste = null!;
	private ToolStripMenuItem mnuInput = null!;
	private ToolStripMenuItem mnuGoto = null!;
	private ToolStripMenuItem mnuDeleteRows = null!;
	private ToolStripMenuItem mnuInvert = null!;
	private ToolStripMenuItem mnuFlipHorizontal = null!;
	private ToolStripMenuItem mnuFlipVertical = null!;
	private ToolStripMenuItem mnuRotate = null!;
	private ContextMenuStrip mnuTiming = null!;
	private ToolStripMenuItem mnuMerge = null!;
	private ToolStripMenuItem mnuUnmerge = null!;
	private ToolStripMenuItem mnuMoveUp = null!;
	private ToolStripMenuItem mnuMoveDown = null!;
	private ToolStripMenuItem mnuDeleteBlock = null!;
	private ContextMenuStrip mnuGroup = null!;
	private ToolStripMenuItem mnuGroupCopy = null!;
	private ToolStripMenuItem mnuGroupPaste = null!;
	private ToolStripMenuItem mnuGroupSave = null!;
	private ToolStripMenuItem mnuGroupOpen = null!;
	private ToolStripMenuItem mnuGroupClear = null!;
	private ToolTip toolTip = null!;

	public GroupEditor()
	{
		InitializeComponent();
		gridTiming.ColumnHeaders = new[] { "Lặp", "Trễ" };
		demoStrip.AlignLeft = true;
		AlignDemoStrip();
		// Skipped in the designer so design surfaces never subscribe to the preview clock; Dispose
		// unsubscribes at run time.
		if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
			PreviewClock.Tick += OnPreviewTick;
	}

	public GroupEditor(GroupModel model, byte[]? rowDelays = null) : this()
	{
		LoadModel(model, rowDelays);
	}

	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public GroupModel Model => _model;

	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public int StartColumn
	{
		get => gridCells.StartColumn;
		set => gridCells.StartColumn = value;
	}

	[Browsable(false)]
	public int SelectedColumnCount => gridCells.SelectedRange.Width;

	/// <summary>
	/// Deactivating also clears both panes' selections, and the flag is mirrored into the model's
	/// Selected.
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public bool IsActive
	{
		get => _active;
		set
		{
			_active = value;
			_model.Selected = value;
			BackColor = value ? ActiveColor : SystemColors.Control;
			pnlHeader.BackColor = BackColor;
			if (!value)
			{
				gridCells.ClearSelection();
				gridTiming.ClearSelection();
			}
		}
	}

	private static readonly Color ActiveColor = Color.FromArgb(0xFF, 0x95, 0x00);

	public event EventHandler? RemoveRequested;
	public event EventHandler? ColumnCountChanged;
	public event EventHandler? CopyRequested;
	public event EventHandler? PasteRequested;
	public event EventHandler? SaveRequested;
	public event EventHandler? OpenRequested;
	public event EventHandler? GroupActivated;

	/// <summary>
	/// GroupDelay is forced off for editing here. The spinner is set under _loading so its handler
	/// does not resize the sheet or raise ColumnCountChanged. The history is reset to the loaded
	/// state, so undo cannot step back past a load.
	/// </summary>
	public void LoadModel(GroupModel model, byte[]? rowDelays = null)
	{
		_model = model;
		_model.GroupDelay = false;
		_sheet = GroupComposer.ToSheet(_model, rowDelays);
		_loading = true;
		numChannels.Value = Math.Clamp(model.ColumnCount,
			(int)numChannels.Minimum, (int)numChannels.Maximum);
		_loading = false;

		BindSheet();
		ApplyColumnCount();
		// The cursor goes to the first empty row below the data, as wide as the last effect.
		// Example: the last effect spans 3 columns, ColumnCount is 8 and there are 20 rows, which
		// selects (0, 20, 3, 1). The clamp keeps the width between 1 and ColumnCount.
		int span = model.Effects.Count > 0 ? model.Effects[^1].Columns : 1;
		gridCells.Select(new Rectangle(0, _sheet.RowCount,
			Math.Clamp(span, 1, model.ColumnCount), 1));
		gridCells.FirstVisibleRow = 0;
		_history.Reset(_sheet.Clone());
		// Marked dirty so the next tick rebuilds the effects from the freshly composed sheet.
		_dirty = true;
	}

	/// <summary>
	/// Points both grids at the sheet's cell, timing and span data and refreshes the scroll range.
	/// It is called after operations that reshape the sheet (restore, clear, row deletion).
	/// </summary>
	private void BindSheet()
	{
		gridCells.Data = _sheet.Cells;
		gridTiming.Data = _sheet.Timing;
		gridTiming.Spans = _sheet.Spans;
		UpdateScrollRange();
	}

	/// <summary>Rebuild <see cref="Model"/> from the grid if changed.</summary>
	public void Commit()
	{
		if (_dirty)
			RebuildEffects();
	}

	private void RebuildEffects()
	{
		GroupComposer.BuildEffects(_sheet, _model);
		_dirty = false;
		_tick = 0;
	}

	/// <summary>
	/// Rebuilds at once instead of waiting for the next tick, whatever the dirty flag says.
	/// </summary>
	public void ConvertNullToZero()
	{
		gridCells.ConvertNullToZero();
		RebuildEffects();
	}

	/// <summary>
	/// Paste an effect block over the current row selection.
	/// Returns the result of <see cref="GroupSheet.SplitSpans"/>.
	/// </summary>
	public int InsertEffect(CellMatrix value, int delay)
	{
		var sel = gridCells.SelectedRange;
		// An empty selection or an empty block changes nothing and reports 0 splits.
		if (sel.IsEmpty || value.RowCount == 0)
			return 0;

		// Keeps the grid's own change notification from pushing a partial undo state in the middle
		// of the insert; the finally block clears the flag even if the insert throws.
		_loading = true;
		int split;
		try
		{
			gridCells.InsertBlock(value);
			// Timing rows must match the new cell rows before spans over the inserted range are
			// split.
			_sheet.SyncTimingRows();
			split = _sheet.SplitSpans(sel.Y, sel.Y + value.RowCount);
			// Example: a delay of 0 becomes 1 and 300 becomes 255, so the byte cast cannot wrap.
			byte d = (byte)Math.Clamp(delay, 1, MaxTotalColumns);
			for (int i = 0; i < value.RowCount; i++)
			{
				_sheet.SetTiming(sel.Y + i, GroupSheet.DelayColumn, d);
				_sheet.SetTiming(sel.Y + i, GroupSheet.RepeatColumn, 1);
			}
		}
		finally
		{
			_loading = false;
		}

		gridTiming.ClearSelection();
		gridTiming.Invalidate();
		AfterDataGrew(sel.Y + value.RowCount);
		// A single MarkChanged here makes the whole insert one undo step.
		MarkChanged();
		return split;
	}

	public void ClearEffects()
	{
		_sheet.Clear();
		// Emptied right away so the model shows no effects even before the next rebuild; the clear
		// is pushed to the history and can be undone.
		_model.Effects = [];
		BindSheet();
		gridCells.ClearSelection();
		gridTiming.ClearSelection();
		MarkChanged();
	}

	// --- undo / redo -----------------------------------------------------

	public void Undo()
	{
		// The history returns null when there is nothing to undo, and the call is then a no-op.
		if (_history.Undo() is { } state)
			RestoreState(state);
	}

	public void Redo()
	{
		if (_history.Redo() is { } state)
			RestoreState(state);
	}

	private void RestoreState(GroupSheet state)
	{
		// Restoring does not push onto the history, so redo entries are kept. The effects are
		// rebuilt lazily through _dirty. The channel count is not part of the history, so the
		// restored cells keep the group's current count.
		_sheet.Restore(state);
		_sheet.SetColumnCount(_model.ColumnCount);
		_sheet.SplitDelaySpans();
		BindSheet();
		_dirty = true;
	}

	// --- edits -----------------------------------------------------------

	private void MarkChanged()
	{
		// The clone is taken after the edit, so each history entry is a post-edit state.
		_dirty = true;
		_history.Push(_sheet.Clone());
		UpdateScrollRange();
		gridCells.Invalidate();
		gridTiming.Invalidate();
	}

	private void numChannels_ValueChanged(object? sender, EventArgs e)
	{
		if (_loading)
			return;

		// Example: with StartColumn 250, maxWidth is 5. Entering 8 writes 5 back to the spinner
		// and returns; that write raises ValueChanged again with 5, which is then applied. Channel
		// changes push no undo state.
		int maxWidth = Math.Max(1, MaxTotalColumns - StartColumn);
		int n = (int)numChannels.Value;
		if (n > maxWidth)
		{
			numChannels.Value = maxWidth;
			return;
		}

		_sheet.SetColumnCount(n);
		_model.ColumnCount = n;
		ApplyColumnCount();
		_dirty = true;
		ColumnCountChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Apply the current column count to the panes.</summary>
	private void ApplyColumnCount()
	{
		// Rebinds the cells after a column change and clears the selection, which may no longer
		// fit. The control's own Width changes to fit the timing pane, the cell columns, the
		// scroll bar and the padding.
		int count = _sheet.ColumnCount;
		gridCells.Data = _sheet.Cells;
		gridCells.ClearSelection();
		demoStrip.ColumnCount = count;
		demoStrip.Row = null;
		Width = gridTiming.Width + gridCells.GetPreferredWidth(count)
		        + vScroll.Width + Padding.Horizontal;
		AlignDemoStrip();
	}

	/// <summary>Line the demo strip up over the cell pane.</summary>
	private void AlignDemoStrip()
	{
		// The X of cell column 0 across the whole body. The spinner is stretched (at least 40
		// logical pixels) so that the demo strip, which fills the rest of the header, starts above
		// the first cell column.
		int left = gridTiming.Width + gridCells.GetColumnX(0);
		numChannels.Width = Math.Max(LogicalToDeviceUnits(40), left - btnRemove.Width);
		demoStrip.PixelCellSize = gridCells.ColumnPixelWidth;
		demoStrip.Invalidate();
	}

	// --- preview ---------------------------------------------------------

	private void OnPreviewTick(object? sender, EventArgs e)
	{
		// Hidden editors neither rebuild nor advance their preview.
		if (!Visible)
			return;

		if (_dirty)
			RebuildEffects();

		if (_model.Effects.Count == 0)
		{
			if (demoStrip.Row != null)
				demoStrip.Row = null;
			return;
		}

		// A null row leaves the previously shown row on the strip.
		byte?[]? row = _model.GetPlayingRowData(_tick, false);
		if (row != null)
			demoStrip.Row = row;
		// Wraps to 0 at int.MaxValue instead of overflowing.
		_tick = _tick == int.MaxValue ? 0 : _tick + 1;
	}

	// --- grid events -----------------------------------------------------

	private void gridCells_DataChanged(object? sender, EventArgs e)
	{
		if (_loading)
			return;
		// The timing row count before syncing shows whether the edit added rows that need
		// scrolling into view.
		int oldCount = _sheet.Timing.RowCount;
		_sheet.SyncTimingRows();
		if (_sheet.RowCount > oldCount)
			AfterDataGrew(_sheet.RowCount);
		MarkChanged();
	}

	/// <summary>Rows spilled below the 12-row view height keep the view pinned to them.</summary>
	private void AfterDataGrew(int lastRow)
	{
		// Example: lastRow 20 moves the first visible row to at least 8, unless the grid is set to
		// keep its position.
		if (lastRow > 12 && !gridCells.KeepPosition)
			gridCells.FirstVisibleRow = Math.Max(gridCells.FirstVisibleRow, lastRow - 12);
		UpdateScrollRange();
	}

	private void gridTiming_DataChanged(object? sender, EventArgs e)
	{
		_sheet.SyncTimingRows();
		MarkChanged();
	}

	private void gridTiming_SelectionChanged(object? sender, EventArgs e)
	{
		// Merged/timing-block selections highlight all cells of the block's rows.
		var sel = gridTiming.SelectedRange;
		gridCells.ClearSelection();
		if (!sel.IsEmpty)
			gridCells.SelectRows(sel.Y, sel.Height);
	}

	/// <summary>
	/// Selecting cells drops any timing selection, so SelectedRows then falls back to the cell
	/// range.
	/// </summary>
	private void gridCells_SelectionChanged(object? sender, EventArgs e)
	{
		gridTiming.ClearSelection();
	}

	/// <summary>
	/// A mouse down on the control or on either grid raises GroupActivated so the host can mark
	/// this group active.
	/// </summary>
	private void child_MouseDown(object? sender, MouseEventArgs e)
	{
		GroupActivated?.Invoke(this, EventArgs.Empty);
	}

	// --- scrolling -------------------------------------------------------

	private void UpdateScrollRange()
	{
		int viewHeight = gridCells.VisibleRowCount;
		_syncingScroll = true;
		vScroll.Minimum = 0;
		vScroll.LargeChange = Math.Max(1, viewHeight);
		vScroll.SmallChange = 1;
		// Scrolling always reaches a page past the last row, with a floor of 100. Example: 200
		// rows in a 12-row view gives Maximum 212; with a LargeChange of 12 the highest reachable
		// Value is 201, which the next line clamps to.
		vScroll.Maximum = Math.Max(100, _sheet.RowCount + viewHeight);
		vScroll.Value = Math.Min(gridCells.FirstVisibleRow, vScroll.Maximum - vScroll.LargeChange + 1);
		_syncingScroll = false;
	}

	private void vScroll_ValueChanged(object? sender, EventArgs e)
	{
		if (_syncingScroll)
			return;
		_syncingScroll = true;
		// The scroll bar drives both grids; the flag stops their row-changed events from writing
		// back.
		gridCells.FirstVisibleRow = vScroll.Value;
		gridTiming.FirstVisibleRow = vScroll.Value;
		_syncingScroll = false;
	}

	private void grid_FirstVisibleRowChanged(object? sender, EventArgs e)
	{
		if (_syncingScroll || sender is not CellGrid src)
			return;
		_syncingScroll = true;
		var other = src == gridCells ? gridTiming : gridCells;
		other.FirstVisibleRow = src.FirstVisibleRow;
		// Highest Value the bar can reach. Example: Maximum 100 and LargeChange 12 give 89; a grid
		// scrolled to 95 raises Maximum to 107 so the assignment stays in range.
		int visible = vScroll.Maximum - vScroll.LargeChange + 1;
		if (src.FirstVisibleRow > visible)
			vScroll.Maximum = src.FirstVisibleRow + vScroll.LargeChange;
		vScroll.Value = src.FirstVisibleRow;
		_syncingScroll = false;
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		if (vScroll != null) // null until InitializeComponent has created it
			UpdateScrollRange();
	}

	// --- menus -----------------------------------------------------------

	private void mnuPreview_Click(object? sender, EventArgs e)
	{
		var sel = gridCells.SelectedRange;
		// Clamps the preview to existing rows. Example: a selection from row 5 with height 10 over
		// 8 rows previews rows 5 to 7; a selection wholly below the data does nothing.
		int last = Math.Min(sel.Bottom, _sheet.RowCount) - 1;
		if (sel.IsEmpty || last < sel.Y)
			return;

		// A throwaway model is built, so previewing never touches the edited group's effects.
		var model = new GroupModel(_sheet.ColumnCount, groupDelay: false);
		GroupComposer.BuildEffects(_sheet, model, sel.Y, last);
		using var preview = new PreviewForm(new SingleItemList<GroupModel>(model));
		preview.ShowDialog(FindForm());
	}

	private void mnuCopy_Click(object? sender, EventArgs e) =>
		gridCells.CopyToClipboard();

	private void mnuPaste_Click(object? sender, EventArgs e) =>
		gridCells.PasteFromClipboard(false);

	private void mnuInput_Click(object? sender, EventArgs e)
	{
		// Asks for a value from 0 to 15, defaulting to 15.
		if (NumberInputDialog.Ask(this, "Nhập giá trị", 0, 15, 15) is { } v)
			gridCells.FillSelection((byte)v);
	}

	private void mnuGoto_Click(object? sender, EventArgs e)
	{
		// Rows are shown 1-based and stored 0-based.
		if (NumberInputDialog.Ask(this, "Nhảy tới hàng", 1, GroupSheet.MaxRowCount,
				gridCells.FirstVisibleRow + 1) is { } row)
			gridCells.FirstVisibleRow = row - 1;
	}

	private void mnuDeleteRows_Click(object? sender, EventArgs e) =>
		DeleteRows(gridCells.SelectedRange);

	private void mnuInvert_Click(object? sender, EventArgs e) =>
		gridCells.InvertSelection();

	private void mnuFlipHorizontal_Click(object? sender, EventArgs e) =>
		gridCells.FlipHorizontal();

	private void mnuFlipVertical_Click(object? sender, EventArgs e) =>
		gridCells.FlipVertical();

	private void mnuRotate_Click(object? sender, EventArgs e) =>
		gridCells.RotateSelection();

	private void DeleteRows(Rectangle selection)
	{
		if (selection.IsEmpty)
			return;
		_sheet.DeleteRows(selection.Y, selection.Height);
		// Selections are cleared before rebinding so no range is left beyond the shortened sheet.
		gridCells.ClearSelection();
		gridTiming.ClearSelection();
		BindSheet();
		MarkChanged();
	}

	/// <summary>Row range of the current selection, falling back to the cell grid's.</summary>
	private Rectangle SelectedRows()
	{
		var r = gridTiming.SelectedRange;
		return r.IsEmpty ? gridCells.SelectedRange : r;
	}

	private void mnuMerge_Click(object? sender, EventArgs e)
	{
		var sel = SelectedRows();
		// Merging needs at least two rows.
		if (sel.IsEmpty || sel.Height <= 1)
			return;
		_sheet.Group(sel.Y, sel.Height, groupDelay: false);
		gridTiming.Invalidate();
		MarkChanged();
	}

	private void mnuUnmerge_Click(object? sender, EventArgs e)
	{
		var sel = SelectedRows();
		// Unmerging acts on the span holding the first selected row, and only if one exists.
		if (sel.IsEmpty || !_sheet.FindSpan(sel.Y).HasValue)
			return;
		_sheet.UnSpanRow(sel.Y);
		gridTiming.Invalidate();
		MarkChanged();
	}

	private void mnuMoveUp_Click(object? sender, EventArgs e) => MoveBlock(up: true);
	private void mnuMoveDown_Click(object? sender, EventArgs e) => MoveBlock(up: false);

	private void MoveBlock(bool up)
	{
		var sel = SelectedRows();
		if (sel.IsEmpty || sel.Y >= _sheet.RowCount)
			return;
		// Keeps the timing column the user had selected, so the moved block is reselected in the
		// same column.
		int col = gridTiming.SelectedRange.IsEmpty ? 0 : gridTiming.SelectedRange.X;
		// When the block cannot move, nothing is selected or pushed to the history.
		if (_sheet.MoveBlock(sel.Y, up, groupDelay: false) is not { } block)
			return;
		gridCells.ClearSelection();
		// Reselects the block where it landed so repeated moves keep acting on it.
		gridTiming.Select(new Rectangle(col, block.Start, 1, block.Length));
		MarkChanged();
	}

	private void mnuDeleteBlock_Click(object? sender, EventArgs e) =>
		DeleteRows(SelectedRows());

	// --- group menu (the demo strip row) ---------------------------------

	private void demoStrip_MouseUp(object? sender, MouseEventArgs e)
	{
		GroupActivated?.Invoke(this, EventArgs.Empty);
		// Only a right click opens the group menu, at the pointer.
		if (e.Button == MouseButtons.Right)
			mnuGroup.Show(demoStrip, e.Location);
	}

	private void btnRemove_Click(object? sender, EventArgs e)
	{
		RemoveRequested?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// The group-level menu items only raise events; the host carries them out.
	/// </summary>
	private void mnuGroupCopy_Click(object? sender, EventArgs e) =>
		CopyRequested?.Invoke(this, EventArgs.Empty);

	private void mnuGroupPaste_Click(object? sender, EventArgs e) =>
		PasteRequested?.Invoke(this, EventArgs.Empty);

	private void mnuGroupSave_Click(object? sender, EventArgs e) =>
		SaveRequested?.Invoke(this, EventArgs.Empty);

	private void mnuGroupOpen_Click(object? sender, EventArgs e) =>
		OpenRequested?.Invoke(this, EventArgs.Empty);

	private void mnuGroupClear_Click(object? sender, EventArgs e) =>
		ClearEffects();

	// --- disposal --------------------------------------------------------

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Drops the preview clock subscription so ticks stop reaching a disposed control.
			PreviewClock.Tick -= OnPreviewTick;
			components?.Dispose();
		}

		base.Dispose(disposing);
	}

	// --- layout ----------------------------------------------------------

	private void InitializeComponent()
	{
		components = new Container();
		pnlHeader = new Panel();
		demoStrip = new DemoStrip();
		numChannels = new SingleStepNumericUpDown();
		btnRemove = new Button();
		pnlBody = new Panel();
		gridCells = new CellGrid();
		mnuCells = new ContextMenuStrip(components);
		mnuPreview = new ToolStripMenuItem();
		mnuCopy = new ToolStripMenuItem();
		mnuPaste = new ToolStripMenuItem();
		mnuInput = new ToolStripMenuItem();
		mnuGoto = new ToolStripMenuItem();
		mnuDeleteRows = new ToolStripMenuItem();
		mnuInvert = new ToolStripMenuItem();
		mnuFlipHorizontal = new ToolStripMenuItem();
		mnuFlipVertical = new ToolStripMenuItem();
		mnuRotate = new ToolStripMenuItem();
		vScroll = new MacScrollBar();
		gridTiming = new CellGrid();
		mnuTiming = new ContextMenuStrip(components);
		mnuMerge = new ToolStripMenuItem();
		mnuUnmerge = new ToolStripMenuItem();
		mnuMoveUp = new ToolStripMenuItem();
		mnuMoveDown = new ToolStripMenuItem();
		mnuDeleteBlock = new ToolStripMenuItem();
		mnuGroup = new ContextMenuStrip(components);
		mnuGroupCopy = new ToolStripMenuItem();
		mnuGroupPaste = new ToolStripMenuItem();
		mnuGroupSave = new ToolStripMenuItem();
		mnuGroupOpen = new ToolStripMenuItem();
		mnuGroupClear = new ToolStripMenuItem();
		toolTip = new ToolTip(components);
		pnlHeader.SuspendLayout();
		((ISupportInitialize)numChannels).BeginInit();
		pnlBody.SuspendLayout();
		mnuCells.SuspendLayout();
		mnuTiming.SuspendLayout();
		mnuGroup.SuspendLayout();
		SuspendLayout();

		// pnlHeader
		pnlHeader.Controls.Add(demoStrip);
		pnlHeader.Controls.Add(numChannels);
		pnlHeader.Controls.Add(btnRemove);
		pnlHeader.Dock = DockStyle.Top;
		pnlHeader.Location = new Point(0, 0);
		pnlHeader.Name = "pnlHeader";
		pnlHeader.Size = new Size(355, 24);
		pnlHeader.TabIndex = 0;

		// demoStrip
		demoStrip.Dock = DockStyle.Fill;
		demoStrip.Location = new Point(101, 0);
		demoStrip.Name = "demoStrip";
		demoStrip.Size = new Size(254, 24);
		demoStrip.TabIndex = 2;
		toolTip.SetToolTip(demoStrip, "Xem thử nhóm — chuột phải để Copy / Paste / Lưu / Mở nhóm");
		demoStrip.MouseUp += demoStrip_MouseUp;

		// numChannels
		numChannels.Dock = DockStyle.Left;
		numChannels.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
		numChannels.Location = new Point(30, 0);
		numChannels.Maximum = MaxTotalColumns;
		numChannels.Minimum = 1;
		numChannels.Name = "numChannels";
		numChannels.Size = new Size(71, 25);
		numChannels.TabIndex = 1;
		numChannels.TextAlign = HorizontalAlignment.Center;
		toolTip.SetToolTip(numChannels, "Số cổng sử dụng");
		numChannels.Value = 8;
		numChannels.ValueChanged += numChannels_ValueChanged;

		// btnRemove
		btnRemove.BackColor = Color.Orchid;
		btnRemove.Dock = DockStyle.Left;
		btnRemove.FlatAppearance.BorderSize = 0;
		btnRemove.FlatStyle = FlatStyle.Flat;
		btnRemove.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
		btnRemove.ForeColor = Color.White;
		btnRemove.Location = new Point(0, 0);
		btnRemove.Name = "btnRemove";
		btnRemove.Size = new Size(30, 24);
		btnRemove.TabIndex = 0;
		btnRemove.TabStop = false;
		btnRemove.Text = "X";
		toolTip.SetToolTip(btnRemove, "Xoá nhóm này");
		btnRemove.UseVisualStyleBackColor = false;
		btnRemove.Click += btnRemove_Click;

		// pnlBody
		pnlBody.Controls.Add(gridCells);
		pnlBody.Controls.Add(vScroll);
		pnlBody.Controls.Add(gridTiming);
		pnlBody.Dock = DockStyle.Fill;
		pnlBody.Location = new Point(0, 24);
		pnlBody.Name = "pnlBody";
		pnlBody.Size = new Size(355, 476);
		pnlBody.TabIndex = 1;

		// gridCells
		gridCells.CellMenu = mnuCells;
		gridCells.Dock = DockStyle.Fill;
		gridCells.Font = new Font("Segoe UI", 8f);
		gridCells.Location = new Point(60, 0);
		gridCells.Name = "gridCells";
		gridCells.Size = new Size(277, 476);
		gridCells.TabIndex = 1;
		gridCells.DataChanged += gridCells_DataChanged;
		gridCells.SelectionChanged += gridCells_SelectionChanged;
		gridCells.FirstVisibleRowChanged += grid_FirstVisibleRowChanged;
		gridCells.MouseDown += child_MouseDown;

		// mnuCells
		mnuCells.Items.AddRange(new ToolStripItem[]
		{
			mnuPreview, mnuCopy, mnuPaste, mnuInput, mnuGoto,
			mnuDeleteRows, mnuInvert, mnuFlipHorizontal, mnuFlipVertical, mnuRotate
		});
		mnuCells.Name = "mnuCells";
		mnuCells.Size = new Size(181, 224);

		mnuPreview.Image = Properties.Resources.PlaySmall;
		mnuPreview.Name = "mnuPreview";
		mnuPreview.Size = new Size(180, 22);
		mnuPreview.Text = "Xem thử";
		mnuPreview.Click += mnuPreview_Click;

		mnuCopy.Image = Properties.Resources.Copy;
		mnuCopy.Name = "mnuCopy";
		mnuCopy.ShortcutKeyDisplayString = "Ctrl+C";
		mnuCopy.Size = new Size(180, 22);
		mnuCopy.Text = "Copy";
		mnuCopy.Click += mnuCopy_Click;

		mnuPaste.Image = Properties.Resources.Paste;
		mnuPaste.Name = "mnuPaste";
		mnuPaste.ShortcutKeyDisplayString = "Ctrl+V";
		mnuPaste.Size = new Size(180, 22);
		mnuPaste.Text = "Paste";
		mnuPaste.Click += mnuPaste_Click;

		mnuInput.Image = Properties.Resources.Input;
		mnuInput.Name = "mnuInput";
		mnuInput.Size = new Size(180, 22);
		mnuInput.Text = "Nhập giá trị";
		mnuInput.Click += mnuInput_Click;

		mnuGoto.Image = Properties.Resources.Goto;
		mnuGoto.Name = "mnuGoto";
		mnuGoto.Size = new Size(180, 22);
		mnuGoto.Text = "Nhảy tới hàng";
		mnuGoto.Click += mnuGoto_Click;

		mnuDeleteRows.Image = Properties.Resources.DeleteRows;
		mnuDeleteRows.Name = "mnuDeleteRows";
		mnuDeleteRows.Size = new Size(180, 22);
		mnuDeleteRows.Text = "Xóa hàng đã chọn";
		mnuDeleteRows.Click += mnuDeleteRows_Click;

		mnuInvert.Image = Properties.Resources.Invert;
		mnuInvert.Name = "mnuInvert";
		mnuInvert.Size = new Size(180, 22);
		mnuInvert.Text = "Đảo giá trị";
		mnuInvert.Click += mnuInvert_Click;

		mnuFlipHorizontal.Image = Properties.Resources.FlipHorizontal;
		mnuFlipHorizontal.Name = "mnuFlipHorizontal";
		mnuFlipHorizontal.Size = new Size(180, 22);
		mnuFlipHorizontal.Text = "Lật ngang";
		mnuFlipHorizontal.Click += mnuFlipHorizontal_Click;

		mnuFlipVertical.Image = Properties.Resources.FlipVertical;
		mnuFlipVertical.Name = "mnuFlipVertical";
		mnuFlipVertical.Size = new Size(180, 22);
		mnuFlipVertical.Text = "Lật dọc";
		mnuFlipVertical.Click += mnuFlipVertical_Click;

		mnuRotate.Image = Properties.Resources.Rotate;
		mnuRotate.Name = "mnuRotate";
		mnuRotate.Size = new Size(180, 22);
		mnuRotate.Text = "Quay dữ liệu";
		mnuRotate.Click += mnuRotate_Click;

		// vScroll
		vScroll.AlwaysVisible = false;
		vScroll.BackColor = Color.AliceBlue;
		vScroll.Dock = DockStyle.Right;
		vScroll.Location = new Point(343, 0);
		vScroll.Name = "vScroll";
		vScroll.Size = new Size(12, 476);
		vScroll.ThumbColor = Color.Black;
		vScroll.TabIndex = 2;
		vScroll.ValueChanged += vScroll_ValueChanged;

		// gridTiming
		gridTiming.AllowNull = false;
		gridTiming.AlwaysShowValues = true;
		gridTiming.CellMenu = mnuTiming;
		gridTiming.CellTextColor = Color.Black;
		gridTiming.Dock = DockStyle.Left;
		gridTiming.DoubleClickToggle = false;
		gridTiming.FillCells = false;
		gridTiming.Font = new Font("Segoe UI", 8f);
		gridTiming.HideRepeatOutsideSpans = true;
		gridTiming.Location = new Point(0, 0);
		gridTiming.LogicalColumnWidth = 30;
		gridTiming.MaxValue = MaxTotalColumns;
		gridTiming.MinValue = 1;
		gridTiming.MultiColumnSelect = false;
		gridTiming.Name = "gridTiming";
		gridTiming.ShowRowHeader = false;
		gridTiming.Size = new Size(60, 476);
		gridTiming.TabIndex = 0;
		gridTiming.DataChanged += gridTiming_DataChanged;
		gridTiming.SelectionChanged += gridTiming_SelectionChanged;
		gridTiming.FirstVisibleRowChanged += grid_FirstVisibleRowChanged;
		gridTiming.MouseDown += child_MouseDown;

		// mnuTiming
		mnuTiming.Items.AddRange(new ToolStripItem[]
		{
			mnuMerge, mnuUnmerge, mnuMoveUp, mnuMoveDown, mnuDeleteBlock
		});
		mnuTiming.Name = "mnuTiming";
		mnuTiming.Size = new Size(206, 114);

		mnuMerge.Image = Properties.Resources.Merge;
		mnuMerge.Name = "mnuMerge";
		mnuMerge.Size = new Size(205, 22);
		mnuMerge.Text = "Ghép trạng thái";
		mnuMerge.Click += mnuMerge_Click;

		mnuUnmerge.Image = Properties.Resources.Unmerge;
		mnuUnmerge.Name = "mnuUnmerge";
		mnuUnmerge.Size = new Size(205, 22);
		mnuUnmerge.Text = "Bỏ ghép trạng thái";
		mnuUnmerge.Click += mnuUnmerge_Click;

		mnuMoveUp.Image = Properties.Resources.MoveUp;
		mnuMoveUp.Name = "mnuMoveUp";
		mnuMoveUp.Size = new Size(205, 22);
		mnuMoveUp.Text = "Di chuyển lên trên";
		mnuMoveUp.Click += mnuMoveUp_Click;

		mnuMoveDown.Image = Properties.Resources.MoveDown;
		mnuMoveDown.Name = "mnuMoveDown";
		mnuMoveDown.Size = new Size(205, 22);
		mnuMoveDown.Text = "Di chuyển xuống dưới";
		mnuMoveDown.Click += mnuMoveDown_Click;

		mnuDeleteBlock.Image = Properties.Resources.Delete;
		mnuDeleteBlock.Name = "mnuDeleteBlock";
		mnuDeleteBlock.Size = new Size(205, 22);
		mnuDeleteBlock.Text = "Xoá nhóm trạng thái này";
		mnuDeleteBlock.Click += mnuDeleteBlock_Click;

		// mnuGroup
		mnuGroup.Items.AddRange(new ToolStripItem[]
		{
			mnuGroupCopy, mnuGroupPaste, mnuGroupSave, mnuGroupOpen, mnuGroupClear
		});
		mnuGroup.Name = "mnuGroup";
		mnuGroup.Size = new Size(165, 114);

		mnuGroupCopy.Image = Properties.Resources.Copy;
		mnuGroupCopy.Name = "mnuGroupCopy";
		mnuGroupCopy.Size = new Size(164, 22);
		mnuGroupCopy.Text = "Copy nhóm";
		mnuGroupCopy.Click += mnuGroupCopy_Click;

		mnuGroupPaste.Image = Properties.Resources.Paste;
		mnuGroupPaste.Name = "mnuGroupPaste";
		mnuGroupPaste.Size = new Size(164, 22);
		mnuGroupPaste.Text = "Paste nhóm";
		mnuGroupPaste.Click += mnuGroupPaste_Click;

		mnuGroupSave.Image = Properties.Resources.SaveSmall;
		mnuGroupSave.Name = "mnuGroupSave";
		mnuGroupSave.Size = new Size(164, 22);
		mnuGroupSave.Text = "Lưu nhóm...";
		mnuGroupSave.Click += mnuGroupSave_Click;

		mnuGroupOpen.Image = Properties.Resources.OpenSmall;
		mnuGroupOpen.Name = "mnuGroupOpen";
		mnuGroupOpen.Size = new Size(164, 22);
		mnuGroupOpen.Text = "Mở nhóm...";
		mnuGroupOpen.Click += mnuGroupOpen_Click;

		mnuGroupClear.Image = Properties.Resources.ClearAll;
		mnuGroupClear.Name = "mnuGroupClear";
		mnuGroupClear.Size = new Size(164, 22);
		mnuGroupClear.Text = "Xoá hết hiệu ứng";
		mnuGroupClear.Click += mnuGroupClear_Click;

		// GroupEditor
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		Controls.Add(pnlBody);
		Controls.Add(pnlHeader);
		Name = "GroupEditor";
		Padding = new Padding(2);
		Size = new Size(355, 500);
		MouseDown += child_MouseDown;
		pnlHeader.ResumeLayout(false);
		((ISupportInitialize)numChannels).EndInit();
		pnlBody.ResumeLayout(false);
		mnuCells.ResumeLayout(false);
		mnuTiming.ResumeLayout(false);
		mnuGroup.ResumeLayout(false);
		ResumeLayout(false);
	}
}
