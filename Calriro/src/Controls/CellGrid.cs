using Calriro.Core.Editing;
using Calriro.Core.Models;
using Calriro.Core.Storage;
using System.ComponentModel;

namespace Calriro.Controls;

/// <summary>
/// The cell table. Displays a Calriro.Core.Models.CellMatrix as a grid of cells.
/// The backing matrix and spans are exposed as <see cref="Data"/> and <see cref="Spans"/>.
/// This base class draws cells and spans, while handling cell selection and editing.
/// </summary>
[DesignerCategory("Code")]
public class CellGrid : Control
{
    // Layout constants in logical units
    private const int LogicalCellHeight = 20;
    private const int LogicalHeaderHeight = 20;
    private const int LogicalRowHeaderWidth = 40;
    private const int WheelRows = 3;
    private const int AutoScrollIntervalMs = 75;
    private const int LogicalAutoScrollZone = 20;
    /// <summary>
    /// Measured in pixels and not scaled.
    /// </summary>
    private const int DoubleClickSlop = 5;
    private const int MaxRows = 20000;

    private IReadOnlyList<CellSpan>? _spans;
    private int _firstRow;      // zero-based index of the first visible row
    private int _startColumn;   // offset added to the column header numbers
    /// <summary>
    /// The header row that shift clicks extend from. It is null after clicks outside the grid and
    /// row header.
    /// </summary>
    private int? _lastHeaderRow;
    private bool _selectingRows;
    private bool _dragging;
    private bool _waitDrag;
    private bool _menuPending;
    private bool _doubleClickPending;
    private Point _mouseDownAt;
    private Point _lastMouseDown;
    private long _lastMouseDownTicks;
    private byte _typedValue;
    private System.Windows.Forms.Timer? _autoScrollTimer;
    private int _autoScrollStep;
    private bool _autoScrollUp;
    private Font? _cornerFont;

    public CellGrid()
    {
        // Painting is done only in OnPaint and double buffered. ResizeRedraw is needed because
        // VisibleRowCount depends on Height.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
            | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
            | ControlStyles.Selectable, true);
        // With standard clicks off, a double click arrives as two ordinary mouse downs, and
        // OnMouseDown detects it by hand.
        SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, false);
        TabStop = true;
    }

    #region Data and appearance

    /// <summary>The values, one cell per grid position, null cells are empty.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public CellMatrix Data
    {
        get => _data;
        set { _data = value; Invalidate(); }
    }
    /// <summary>
    /// Starts with zero rows and one column.
    /// </summary>
    private CellMatrix _data = new(0, 1);

    /// <summary>Spans drawn as merged cells showing the value of their first cell.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IReadOnlyList<CellSpan>? Spans
    {
        get => _spans;
        set { _spans = value; Invalidate(); }
    }

    /// <summary>Offset added to the numbers shown in the column headers.</summary>
    [DefaultValue(0)]
    public int StartColumn
    {
        get => _startColumn;
        set { _startColumn = value; Invalidate(); }
    }

    /// <summary>Largest value that can be typed into a cell.</summary>
    [DefaultValue(15)]
    public int MaxValue { get; set; } = 15;

    /// <summary>Smallest value stored by fills; lower values are raised to it.</summary>
    [DefaultValue(typeof(byte), "0")]
    public byte MinValue { get; set; }

    /// <summary>Whether the Delete key empties the selected cells.</summary>
    [DefaultValue(true)]
    public bool AllowNull { get; set; } = true;

    /// <summary>Whether selections may span several columns instead of a single column.</summary>
    [DefaultValue(true)]
    public bool MultiColumnSelect { get; set; } = true;

    /// <summary>Whether double-clicking a cell toggles its value.</summary>
    [DefaultValue(true)]
    public bool DoubleClickToggle { get; set; } = true;

    /// <summary>Whether cells are filled with the palette color of their value.</summary>
    [DefaultValue(true)]
    public bool FillCells { get; set; } = true;

    /// <summary>Whether the row header column with row numbers is drawn.</summary>
    [DefaultValue(true)]
    public bool ShowRowHeader
    {
        get => _showRowHeader;
        set { _showRowHeader = value; Invalidate(); }
    }
    private bool _showRowHeader = true;

    /// <summary>The font color of the cell values.</summary>
    [DefaultValue(typeof(Color), "White")]
    public Color CellTextColor { get; set; } = Color.White;

    /// <summary>Logical width of a cell in pixels at 100% zoom.</summary>
    [DefaultValue(20)]
    public int LogicalColumnWidth
    {
        get => _logicalColumnWidth;
        set { _logicalColumnWidth = value; Invalidate(); }
    }
    private int _logicalColumnWidth = 20;

    /// <summary>Whether values are drawn in all cells instead of only the selected ones.</summary>
    [DefaultValue(false)]
    public bool AlwaysShowValues { get; set; }

    /// <summary>Whether values in the first column are left undrawn.</summary>
    [DefaultValue(false)]
    public bool HideRepeatOutsideSpans { get; set; }

    /// <summary>Optional column header texts, used when there is one per column.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string[]? ColumnHeaders { get; set; }

    /// <summary>Context menu shown on a right click in the grid or the row header.</summary>
    [DefaultValue(null)]
    public ContextMenuStrip? CellMenu { get; set; }

    /// <summary>Set while a paste raises DataChanged, when the paste keeps the scroll position.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool KeepPosition { get; private set; }

    /// <summary>The number of columns in the data.</summary>
    [Browsable(false)]
    public int ColumnCount => _data.ColumnCount;

    /// <summary>The number of rows in the data.</summary>
    [Browsable(false)]
    public int RowCount => _data.RowCount;

    /// <summary>Zero-based index of the first displayed row, controllable by a scroll bar.</summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int FirstVisibleRow
    {
        get => _firstRow;
        set
        {
            // The limit depends on MaxRows, not RowCount, so scrolling may pass the data. With 30
            // visible rows the largest first row is 20000 - 30 + 1 = 19971.
            var v = Math.Clamp(value, 0, Math.Max(0, MaxRows - VisibleRowCount + 1));
            // An unchanged value raises no event and no repaint, for example when the wheel turns
            // at the top.
            if (v == _firstRow) return;
            _firstRow = v;
            Invalidate();
            FirstVisibleRowChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The number of rows that fit into the grid part below the header.</summary>
    [Browsable(false)]
    public int VisibleRowCount => Math.Max(1, (int)Math.Ceiling((double)(Height - HeaderHeight) / CellHeight));

    private int CellHeight => LogicalToDeviceUnits(LogicalCellHeight);
    private int CellWidth => LogicalToDeviceUnits(_logicalColumnWidth);
    private int HeaderHeight => LogicalToDeviceUnits(LogicalHeaderHeight);
    private int RowHeaderWidth => _showRowHeader ? LogicalToDeviceUnits(LogicalRowHeaderWidth) : 0;

    /// <summary>Screen x-coordinate of the left edge of a column, under the current
    /// zoom level and row header width.</summary>
    public int GetColumnX(int column) => RowHeaderWidth + column * CellWidth;

    /// <summary>Width of one column in screen pixels under the current zoom level.</summary>
    [Browsable(false)]
    public int ColumnPixelWidth => CellWidth;

    /// <summary>Preferred control width in screen pixels for showing <paramref name="columns"/>
    /// columns, under the current zoom level and row header width.</summary>
    public int GetPreferredWidth(int columns) => RowHeaderWidth + columns * CellWidth;

    #endregion

    #region Selection

    /// <summary>Currently selected cells as a rectangle, empty if none.</summary>
    [Browsable(false)]
    public Rectangle SelectedRange
    {
        get
        {
            // Cells are counted in columns and rows. A negative anchor means nothing is selected.
            if (_anchor.X < 0 || _anchor.Y < 0) return Rectangle.Empty;
            if (_end.X < 0 || _end.Y < 0) return new(_anchor.X, _anchor.Y, 1, 1);
            var left = Math.Min(_anchor.X, _end.X);
            var right = Math.Max(_anchor.X, _end.X);
            var top = Math.Min(_anchor.Y, _end.Y);
            var bottom = Math.Max(_anchor.Y, _end.Y);
            // Both corners are inclusive. Anchor (2,5) with end (0,3) gives X 0, Y 3, width 3,
            // height 3.
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }
    }

    private static readonly Point None = new(-1, -1);
    private Point _anchor = None;
    private Point _end = None;

    /// <summary>Raised when the values of the cells change.</summary>
    public event EventHandler? DataChanged;

    /// <summary>Raised when the selection changes.</summary>
    public event EventHandler? SelectionChanged;

    /// <summary>Raised when the first visible row changes.</summary>
    public event EventHandler? FirstVisibleRowChanged;

    /// <summary>Notifies that the data changed, raises DataChanged.</summary>
    protected virtual void OnDataChanged()
    {
        DataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Notifies that the selection changed, raises SelectionChanged.</summary>
    protected virtual void OnSelectionChanged()
    {
        // Digits typed after a selection change start a new number.
        _typedValue = 0;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Removes the current selection.</summary>
    public void ClearSelection()
    {
        _anchor = _end = None;
        Invalidate();
    }

    /// <summary>Selects all cells of the given rows (a new selection).</summary>
    public void SelectRows(int row, int count)
    {
        _anchor = new(0, row);
        // Neither this method nor SelectAllCells raises SelectionChanged.
        _end = new(ColumnCount - 1, row + count - 1);
        Invalidate();
    }

    /// <summary>Selects the given cell range (a new selection), extended to full spans.</summary>
    public void Select(Rectangle range)
    {
        _anchor = range.Location;
        // Right and Bottom are exclusive, so the inclusive end cell is one less.
        _end = new(range.Right - 1, range.Bottom - 1);
        CorrectSpanSelection();
        OnSelectionChanged();
    }

    /// <summary>Selects the whole table (a new selection).</summary>
    public void SelectAllCells()
    {
        _anchor = new(0, 0);
        // Math.Max keeps row 0 selected when there is no data.
        _end = new(ColumnCount - 1, Math.Max(0, RowCount - 1));
        Invalidate();
    }

    private CellSpan? SpanAt(Point cell)
    {
        if (_spans is null) return null;
        foreach (var s in _spans)
            if (s.Contains(cell.X, cell.Y)) return s;
        return null;
    }

    private bool RowHasSpan(int row)
    {
        if (_spans is null) return false;
        foreach (var s in _spans)
            if (s.ContainsRow(row)) return true;
        return false;
    }

    /// <summary>Extends the selection to full spans, so that partially covered
    /// spans are selected whole.</summary>
    private void CorrectSpanSelection()
    {
        var aSpan = SpanAt(_anchor);
        var eSpan = SpanAt(_end);
        // A downward or single-cell selection snaps the anchor to the top of its span and the end
        // to the bottom of its span. An upward selection does the reverse, so every touched span
        // is covered whole.
        if (_anchor.Y <= _end.Y || _end.X < 0)
        {
            if (aSpan is not null)
            {
                _anchor = new(aSpan.Value.Column, aSpan.Value.Row); // start the rows
                // A single cell inside a span selects the whole span.
                if (_end.X < 0)
                {
                    _end = new(aSpan.Value.Column, aSpan.Value.Bottom - 1);
                    Invalidate();
                    return;
                }
            }
            if (eSpan is not null)
                _end = new(eSpan.Value.Column, eSpan.Value.Bottom - 1);
        }
        else
        {
            if (aSpan is not null)
                _anchor = new(aSpan.Value.Column, aSpan.Value.Bottom - 1); // start the rows
            if (eSpan is not null)
                _end = new(eSpan.Value.Column, eSpan.Value.Row);
        }
        Invalidate();
    }

    /// <summary>Fills the selected cells with a value or empties them (null),
    /// removes redundant rows when cells were emptied.</summary>
    public void FillSelection(byte? value)
    {
        // A lifted comparison with null is false, so null stays null and empties the cells.
        if (value < MinValue) value = MinValue;
        var range = SelectedRange;
        if (range.IsEmpty) return;

        new CellMatrix(range.Height, range.Width, value).CopyTo(_data, range.Y, range.X);
        // Rows are tidied only when cells were emptied.
        if (value is null) _data.RemoveRedundantRows();
        Invalidate();
        OnDataChanged();
    }

    /// <summary>Writes a block of cells at the selection and selects the row below it.</summary>
    public void InsertBlock(CellMatrix block)
    {
        var range = SelectedRange;
        int x = range.IsEmpty ? 0 : range.X;
        int y = range.IsEmpty ? 0 : range.Y;
        block.CopyTo(_data, y, x);
        Invalidate();
        OnDataChanged();
        // The new selection is the row just below the block, with the block's width.
        var rowsBelow = y + block.RowCount;
        _anchor = new(x, rowsBelow);
        _end = new(x + block.ColumnCount - 1, rowsBelow);
    }

    /// <summary>Pastes a block of cells at the top left corner of the selection.</summary>
    public void Paste(CellMatrix block, bool keepPosition)
    {
        var range = SelectedRange;
        if (range.IsEmpty) return;
        block.CopyTo(_data, range.Y, range.X, true);
        // KeepPosition is true only while DataChanged handlers run for this paste.
        KeepPosition = keepPosition;
        OnDataChanged();
        // Selects the row just below the pasted block and raises SelectionChanged.
        Select(new Rectangle(range.X, range.Y + block.RowCount, block.ColumnCount, 1));
        // Scrolls so the new selected row lies 12 rows below the top. With range.Y 30, a 5-row
        // block and first row 10: 35 > 22, so the first row becomes 23.
        if (!keepPosition && range.Y + block.RowCount > 12 + FirstVisibleRow)
            FirstVisibleRow = range.Y + block.RowCount - 12;
        KeepPosition = false;
        Invalidate();
    }

    /// <summary>The selected cells or null when nothing is selected.</summary>
    public CellMatrix? CopySelection()
    {
        var range = SelectedRange;
        // Passes the last row and column inclusive.
        return range.IsEmpty ? null : _data.Slice(range.Y, range.X, range.Bottom - 1, range.Right - 1);
    }

    /// <summary>Copies the selected cells to the Windows clipboard as text.</summary>
    public void CopyToClipboard()
    {
        var cells = CopySelection();
        if (cells is null) return;
        Clipboard.SetText(ProjectSerializer.SerializeCells(cells));
    }

    /// <summary>Pastes cells from the Windows clipboard to the top left corner
    /// of the selection.</summary>
    public void PasteFromClipboard(bool keepPosition)
    {
        if (!Clipboard.ContainsText()) return;
        var cells = ProjectSerializer.DeserializeCells(Clipboard.GetText());
        if (cells is not null) Paste(cells, keepPosition);
    }

    /// <summary>Inverts the values of the selected cells (0 to 15 and vice versa)</summary>
    public void InvertSelection()
    {
        TransformSelection((range, _) =>
        {
            for (int y = range.Top; y < range.Bottom; y++)
                for (int x = range.Left; x < range.Right; x++)
                    if (_data[y, x] is byte v) _data[y, x] = (byte)(15 - v);
        });
    }

    /// <summary>Mirror the selected cells to the opposite horizontal direction</summary>
    public void FlipHorizontal()
    {
        TransformSelection((range, read) =>
        {
            for (int y = range.Top; y < range.Bottom; y++)
                for (int x = range.Left; x < range.Right; x++)
                    _data[y, x] = read[y - range.Top, range.Right - 1 - x];
        });
    }

    /// <summary>Mirror the selected cells to the opposite vertical direction</summary>
    public void FlipVertical()
    {
        TransformSelection((range, read) =>
        {
            for (int y = range.Top; y < range.Bottom; y++)
                for (int x = range.Left; x < range.Right; x++)
                    _data[y, x] = read[range.Bottom - 1 - y, x - range.Left];
        });
    }

    /// <summary>Builds a square of rows from the first selected row,
    /// each row shifted by one more step than the one above it.</summary>
    public void RotateSelection()
    {
        var range = SelectedRange;
        if (range.IsEmpty) return;
        var count = range.Width;
        var cells = new CellMatrix(count, count);
        for (int y = 0; y < count; y++)
        {
            for (int x = 0; x < count; x++)
            {
                // readX equals (x - y) wrapped into 0..count-1, so row y is the first selected row
                // shifted right by y cells. With count 4 and row y=1, x = 0..3 read columns 3, 0,
                // 1, 2. Only the first selected row is read, and the square is count rows high
                // whatever the selected height.
                int readX = (x == y) ? 0 : (y > x ? count - y + x : x - y);
                cells[y, x] = _data[range.Y, readX + range.X];
            }
        }
        cells.CopyTo(_data, range.Y, range.X);
        Invalidate();
        OnDataChanged();
    }

    private void TransformSelection(Action<Rectangle, CellMatrix> transform)
    {
        var range = SelectedRange;
        if (range.IsEmpty) return;
        var read = _data.Slice(range.Y, range.X, range.Bottom - 1, range.Right - 1);
        transform(range, read);
        Invalidate();
        OnDataChanged();
    }

    /// <summary>Converts null cells to zeros.</summary>
    public void ConvertNullToZero()
    {
        _data.ConvertNullToZero();
        Invalidate();
    }

    #endregion

    #region Mouse and keys

    /// <summary>
    /// Points above the grid give rows above the first visible one, because integer division
    /// truncates toward zero, and the result never drops below 0. With a 20-pixel header and cells,
    /// y = -50 gives (-70)/20 = -3 rows. Points below the grid are capped at the last visible row.
    /// </summary>
    private int RowAt(int y) =>
        Math.Max(0, FirstVisibleRow + Math.Min(VisibleRowCount - 1, (y - HeaderHeight) / CellHeight));

    /// <summary>
    /// Math.Max keeps the upper bound at 0 when there are no columns.
    /// </summary>
    private int ColumnAt(int x) =>
        Math.Clamp((x - RowHeaderWidth) / CellWidth, 0, Math.Max(0, ColumnCount - 1));

    private Point CellAt(Point location) => new(ColumnAt(location.X), RowAt(location.Y));

    /// <summary>
    /// The right and bottom border lines count as inside.
    /// </summary>
    private bool IsInGrid(Point p) =>
        p.X >= RowHeaderWidth && p.X <= RowHeaderWidth + ColumnCount * CellWidth
        && p.Y >= HeaderHeight && p.Y <= HeaderHeight + VisibleRowCount * CellHeight;

    private bool IsInRowHeader(Point p) =>
        p.X < RowHeaderWidth && p.Y >= HeaderHeight && p.Y <= HeaderHeight + VisibleRowCount * CellHeight;

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // A second left press counts as a double click when it comes within the system
        // double-click time and within DoubleClickSlop pixels of the previous press. The previous
        // press is stored only at the end of this method.
        var now = Environment.TickCount;
        _doubleClickPending = now - _lastMouseDownTicks <= SystemInformation.DoubleClickTime
            && e.Button == MouseButtons.Left
            && Math.Abs(e.X - _lastMouseDown.X) <= DoubleClickSlop
            && Math.Abs(e.Y - _lastMouseDown.Y) <= DoubleClickSlop;
        Focus();
        _menuPending = false;
        var shift = (ModifierKeys & Keys.Shift) != 0;

        if (!IsInGrid(e.Location))
        {
            if (e.Button == MouseButtons.Left && IsInRowHeader(e.Location))
            {
                // select rows, lengthens the selection when shift is down
                int row = RowAt(e.Y);
                // Repeated shift clicks extend from the same header row, because that row is
                // stored only on a plain click.
                if (shift && _lastHeaderRow is int lastRow)
                    SelectRows(Math.Min(lastRow, row), Math.Abs(lastRow - row) + 1);
                else
                {
                    SelectRows(row, 1);
                    _lastHeaderRow = row;
                }
                _selectingRows = true;
            }
            else _lastHeaderRow = null;
            BeginWaitDrag(e);
        }
        else
        {
            // A later shift click in the row header extends from this cell's row.
            _lastHeaderRow = RowAt(e.Y);
            var cell = CellAt(e.Location);
            if (e.Button == MouseButtons.Right && CellMenu is not null)
            {
                _menuPending = true;
                // select the clicked cell when it lies outside the selection
                // in a row that holds a span
                if (!SelectedRange.Contains(cell) && RowHasSpan(cell.Y))
                {
                    _anchor = _end = cell;
                    CorrectSpanSelection();
                    OnSelectionChanged();
                }
            }
            else
            {
                // Without MultiColumnSelect the end stays in the anchor column. The change is
                // announced on mouse up.
                if (!shift) _anchor = _end = cell;
                else _end = new(MultiColumnSelect ? cell.X : _anchor.X, cell.Y);
                CorrectSpanSelection();
                BeginWaitDrag(e);
            }
        }

        base.OnMouseDown(e);
        _lastMouseDownTicks = now;
        _lastMouseDown = e.Location;
    }

    private void BeginWaitDrag(MouseEventArgs e)
    {
        _waitDrag = true;
        _mouseDownAt = e.Location;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (!_waitDrag && !_dragging) return;

        // start dragging after moving at least one cell height
        if (_dragging || Math.Abs(e.X - _mouseDownAt.X) >= CellHeight || Math.Abs(e.Y - _mouseDownAt.Y) >= CellHeight)
        {
            var row = RowAt(e.Y);
            // Dragging from the row header keeps whole rows selected.
            _end = _selectingRows ? new(ColumnCount - 1, row) : new(MultiColumnSelect ? ColumnAt(e.X) : _anchor.X, row);
            CorrectSpanSelection();
            _dragging = true;
            _waitDrag = false;
        }

        if (_dragging) UpdateAutoScroll(e.Y);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        try
        {
            // a double click toggles the selection between empty and the maximum value
            if (_doubleClickPending && DoubleClickToggle)
            {
                _doubleClickPending = false;
                // An anchor cell that is 0 or empty becomes MaxValue, and any other value empties
                // the selection.
                FillSelection(_data[_anchor.Y, _anchor.X] is 0 or null ? (byte)MaxValue : null);
                OnSelectionChanged();
                // Returning here skips base.OnMouseUp. The finally block still resets the drag
                // flags.
                return;
            }

            base.OnMouseUp(e);
            if (!IsInGrid(e.Location))
            {
                // The rows were selected on mouse down and are only announced here.
                if (e.Button == MouseButtons.Left && IsInRowHeader(e.Location))
                {
                    OnSelectionChanged();
                    return;
                }
                if (e.Button == MouseButtons.Right && IsInRowHeader(e.Location))
                    _menuPending = true;
            }

            // The menu opens on release, not on press.
            if (_menuPending)
            {
                CellMenu?.Show(this, e.Location);
                return;
            }

            if (!_dragging)
            {
                if (e.Button != MouseButtons.Left) return;
                var cell = CellAt(e.Location);
                if ((ModifierKeys & Keys.Shift) == 0)
                {
                    _anchor = cell;
                    // _end is None, so SelectedRange gives the single anchor cell.
                    _end = None; // makes SelectedRange give the anchor cell
                }
                else _end = new(MultiColumnSelect ? cell.X : _anchor.X, cell.Y);
                CorrectSpanSelection();
                OnSelectionChanged();
                return;
            }

            StopAutoScroll();
            OnSelectionChanged();
        }
        finally
        {
            // Runs on every return path, so no drag state leaks into the next press.
            _waitDrag = _dragging = _selectingRows = false;
        }
    }

    /// <summary>Scrolls vertically by <see cref="WheelRows"/> rows when the mouse wheel is turned.</summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // A negative delta scrolls down, and the setter clamps the result.
        FirstVisibleRow += e.Delta < 0 ? WheelRows : -WheelRows;
        // Marks the wheel as handled so it is not passed to the parent.
        if (e is HandledMouseEventArgs h) h.Handled = true;
    }

    /// <summary>Starts scrolling when the mouse is out of the grid during dragging.</summary>
    private void UpdateAutoScroll(int mouseY)
    {
        var zone = LogicalToDeviceUnits(LogicalAutoScrollZone);
        if (mouseY < 0 && FirstVisibleRow > 0)
        {
            _autoScrollUp = true;
            // The step grows by one row for each zone of distance outside the control. With a
            // 20-pixel zone, 50 pixels above gives 2 rows per tick and 10 pixels gives 1.
            _autoScrollStep = Math.Max(1, -mouseY / zone);
        }
        else if (mouseY > Height && FirstVisibleRow + VisibleRowCount < MaxRows)
        {
            _autoScrollUp = false;
            _autoScrollStep = Math.Max(1, (mouseY - Height) / zone);
        }
        else
        {
            StopAutoScroll();
            return;
        }

        // The timer is created once and reused. Each tick reads the current direction and step, so
        // later moves change the speed.
        if (_autoScrollTimer is null)
        {
            _autoScrollTimer = new System.Windows.Forms.Timer { Interval = AutoScrollIntervalMs };
            _autoScrollTimer.Tick += (_, _) =>
            {
                var row = _autoScrollUp ? -_autoScrollStep : _autoScrollStep;
                // The selection end moves with the scroll, so the selection grows while the mouse
                // stays still.
                _end.Y = Math.Max(0, _end.Y + row);
                FirstVisibleRow += row;
            };
        }
        _autoScrollTimer.Start();
    }

    private void StopAutoScroll() => _autoScrollTimer?.Stop();

    /// <summary>
    /// The shortcuts are caught before OnKeyDown, and returning true consumes them.
    /// </summary>
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
    {
        switch (keyData)
        {
            case Keys.Control | Keys.C:
                CopyToClipboard();
                return true;
            case Keys.Control | Keys.V:
                PasteFromClipboard(false);
                return true;
            // Ctrl+Shift+V pastes without scrolling.
            case Keys.Control | Keys.Shift | Keys.V:
                PasteFromClipboard(true);
                return true;
            case Keys.Control | Keys.A:
                SelectAllCells();
                return true;
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        int value = e.KeyCode switch
        {
            >= Keys.D0 and <= Keys.D9 when e.Modifiers == Keys.None => (int)e.KeyCode - (int)Keys.D0,
            >= Keys.NumPad0 and <= Keys.NumPad9 when e.Modifiers == Keys.None => (int)e.KeyCode - (int)Keys.NumPad0,
            _ => -1
        };

        if (value >= 0)
        {
            // accumulate digits, start over with the new digit when the value exceeds MaxValue
            var v = _typedValue * 10 + value;
            // Digits accumulate while the number stays within MaxValue. With 15, typing 1, 2, 3
            // gives 1, then 12, then 3. Every digit fills the selection at once.
            _typedValue = (byte)(v <= MaxValue ? v : value);
            FillSelection(_typedValue);
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Delete)
        {
            // Delete is consumed even when emptying is not allowed.
            if (AllowNull) FillSelection(null);
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Space && MultiColumnSelect && _anchor.X >= 0 && _anchor.Y >= 0)
        {
            // toggle the selection between the minimum and the maximum value
            var v = _anchor.Y <= RowCount ? _data[_anchor.Y, _anchor.X] : null;
            // An empty anchor cell counts as not MaxValue, so it becomes MaxValue.
            FillSelection(v == MaxValue ? MinValue : (byte)MaxValue);
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    #endregion

    #region Painting

    protected override void OnFontChanged(EventArgs e)
    {
        // The bold corner font is rebuilt from the new Font on the next paint.
        _cornerFont?.Dispose();
        _cornerFont = null;
        base.OnFontChanged(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.Clear(GridStyle.Background);

        int cellW = CellWidth, cellH = CellHeight, headerH = HeaderHeight;
        int rowHeaderW = RowHeaderWidth;
        int visibleRows = VisibleRowCount, columns = ColumnCount;
        int rightEdge = rowHeaderW + columns * cellW;
        g.DrawRectangle(GridStyle.LinePen, 0, 0, Width - 1, Height - 1);

        PaintHeaders(g, cellW, cellH, headerH, rowHeaderW, visibleRows, columns);

        // paint the grid below the headers on a clipped surface
        var gridArea = new Rectangle(rowHeaderW, headerH, Width - rowHeaderW, Height - headerH);
        // Keeps grid lines and a selection that starts above the first row from covering the
        // headers.
        g.SetClip(gridArea);

        // Using <= draws the closing line after the last column and row.
        for (int c = 0; c <= columns; c++)
            g.DrawLine(GridStyle.LinePen, rowHeaderW + c * cellW, headerH, rowHeaderW + c * cellW, Height);
        for (int r = 0; r <= visibleRows; r++)
            g.DrawLine(GridStyle.LinePen, rowHeaderW, headerH + r * cellH, rightEdge, headerH + r * cellH);

        PaintCells(g, e.ClipRectangle, cellW, cellH, headerH, rowHeaderW, visibleRows, columns);
        PaintSpans(g, cellW, cellH, headerH, rowHeaderW, visibleRows);

        // The selection is drawn last so its brush overlays the cells.
        var sel = SelectedRange;
        if (!sel.IsEmpty)
        {
            var area = new Rectangle(rowHeaderW + sel.X * cellW, headerH + (sel.Y - _firstRow) * cellH,
                sel.Width * cellW, sel.Height * cellH);
            g.FillRectangle(GridStyle.SelectionBrush, area);
        }

        g.ResetClip();
    }

    private void PaintHeaders(Graphics g, int cellW, int cellH, int headerH, int rowHeaderW, int visibleRows, int columns)
    {
        using var textBrush = new SolidBrush(ForeColor);

        g.FillRectangle(GridStyle.HeaderBrush, rowHeaderW, 0, Width - rowHeaderW, headerH);
        for (int c = 0; c < columns; c++)
        {
            var area = new Rectangle(rowHeaderW + c * cellW, 0, cellW, headerH);
            // Header texts are used only when there is exactly one per column. Otherwise
            // StartColumn 8 gives a first header of 9.
            var text = ColumnHeaders is string[] h && h.Length == columns ? h[c] : (c + 1 + _startColumn).ToString();
            g.DrawString(text, Font, textBrush, area, GridStyle.Center);
            g.DrawLine(GridStyle.LinePen, area.Right, 0, area.Right, headerH);
        }

        if (rowHeaderW <= 0) return; // no row header

        g.FillRectangle(GridStyle.HeaderBrush, 0, headerH, rowHeaderW, Height - headerH);
        for (int r = 0; r < visibleRows; r++)
        {
            var area = new Rectangle(0, headerH + r * cellH, rowHeaderW, cellH);
            g.DrawString((r + _firstRow + 1).ToString(), Font, textBrush, area, GridStyle.Center);
            g.DrawLine(GridStyle.LinePen, 0, area.Bottom, rowHeaderW, area.Bottom);
        }

        _cornerFont ??= new Font(Font, FontStyle.Bold);
        // The corner shows the total row count.
        g.DrawString(RowCount.ToString(), _cornerFont, Brushes.DarkRed,
            new Rectangle(0, 0, rowHeaderW, headerH), GridStyle.Center);
    }

    private void PaintSpans(Graphics g, int cellW, int cellH, int headerH, int rowHeaderW, int visibleRows)
    {
        if (_spans is null || _spans.Count == 0) return;
        using var textBrush = new SolidBrush(CellTextColor);

        int lastVisible = _firstRow + visibleRows;
        foreach (var span in _spans)
        {
            // Bottom is exclusive. A span with Row 5 and Bottom 9, under first row 7, draws 2
            // rows.
            int firstRow = Math.Max(_firstRow, span.Row);
            int lastRow = Math.Min(lastVisible, span.Bottom);
            if (firstRow >= lastRow) continue;

            var area = new Rectangle(rowHeaderW + span.Column * cellW,
                headerH + (firstRow - _firstRow) * cellH, cellW, (lastRow - firstRow) * cellH);
            g.FillRectangle(GridStyle.BackgroundBrush, area);
            g.DrawRectangle(GridStyle.LinePen, area.X, area.Y, area.Width - 1, area.Height);

            // The span shows its first cell's value even when that row is scrolled off.
            if (_data[span.Row, span.Column] is byte value)
                g.DrawString(value.ToString(), Font, textBrush, area, GridStyle.Center);
        }
    }

    private void PaintCells(Graphics g, Rectangle clip, int cellW, int cellH, int headerH, int rowHeaderW, int visibleRows, int columns)
    {
        // visible cell rows within the clip rectangle
        int first = Math.Max(_firstRow, _firstRow + (clip.Top - headerH) / cellH);
        int last = Math.Min(Math.Min(RowCount, _firstRow + visibleRows), _firstRow + (clip.Bottom - headerH) / cellH + 1);
        if (first >= last) return;

        var sel = SelectedRange;
        using var textBrush = new SolidBrush(CellTextColor);
        var cells = _data.Data;

        for (int r = first; r < last; r++)
        {
            int top = headerH + (r - _firstRow) * cellH;
            // Data is flat and row-major, so cell (r, c) is at index r * columns + c.
            int rowStart = r * columns;
            for (int c = 0; c < columns; c++)
            {
                if (cells[rowStart + c] is not byte value) continue;
                // The one-pixel inset leaves the grid lines visible.
                var area = new Rectangle(rowHeaderW + c * cellW + 1, top + 1, cellW - 1, cellH - 1);
                if (FillCells) g.FillRectangle(LedPalette.BrushFor(value), area);
                if ((AlwaysShowValues || sel.Contains(c, r)) && SpanAt(new(c, r)) is null &&
                    (!HideRepeatOutsideSpans || c != 0))
                    g.DrawString(value.ToString(), Font, textBrush, area, GridStyle.Center);
            }
        }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The control owns the timer and the corner font.
            _autoScrollTimer?.Dispose();
            _cornerFont?.Dispose();
        }
        base.Dispose(disposing);
    }
}
