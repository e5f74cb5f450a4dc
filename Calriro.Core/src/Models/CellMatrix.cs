using System.Diagnostics;

namespace Calriro.Core.Models;

/// <summary>
/// Ma trận ô dữ liệu (hàng × cột), lưu phẳng theo hàng.
/// Null = ô trống (không hiển thị).
/// </summary>
[DebuggerDisplay("{RowCount}x{ColumnCount}")]
public sealed class CellMatrix
{
    /// <summary>
    /// Data is row-major: cell (row, column) sits at row * columns + column, so with 3 columns cell
    /// (2, 1) is index 7. Null marks an empty cell.
    /// </summary>
    private byte?[] _data;
    private int _rows;
    private int _columns;

    public CellMatrix(int rowCount, int columnCount, byte? fill = null)
    {
        _rows = rowCount;
        _columns = columnCount;
        _data = new byte?[rowCount * columnCount];
        if (fill != null)
            for (var i = 0; i < _data.Length; i++) _data[i] = fill;
    }

    private CellMatrix(int rows, int columns, byte?[] data)
    {
        _rows = rows;
        _columns = columns;
        _data = data;
    }

    /// <summary>Bọc một mảng phẳng có sẵn thành ma trận — không copy.</summary>
    public static CellMatrix Wrap(int rows, int columns, byte?[] data)
    {
        // The array is shared with the caller until Clear, AddRows, RemoveLastRows or a column
        // change replaces it.
        if (data.Length != rows * columns)
            throw new ArgumentException("Kích thước dữ liệu không khớp số hàng x số cột.", nameof(data));
        return new CellMatrix(rows, columns, data);
    }

    public int RowCount => _rows;

    public int ColumnCount
    {
        get => _columns;
        set => SetColumnCount(value);
    }

    public bool IsEmpty => _rows == 0 || _columns == 0;

    public byte?[] Data => _data;

    public byte? this[int row, int column]
    {
        get
        {
            var index = row * _columns + column;
            // A row or column past the end reads as null instead of throwing.
            if (index >= _data.Length || row >= _rows || column >= _columns)
                return null;
            return _data[index];
        }
        set
        {
            var index = row * _columns + column;
            // On write only the flat index is checked; a write past the array is dropped.
            if (index < _data.Length)
                _data[index] = value;
        }
    }

    /// <summary>
    /// byte? is a value type, so cloning the array gives fully independent cells.
    /// </summary>
    public CellMatrix Clone() => new(_rows, _columns, (byte?[])_data.Clone());

    public CellMatrix Slice(int row1, int column1, int row2, int column2)
    {
        // Corners are inclusive: (1, 1, 2, 3) gives 2 rows × 3 columns. Cells beyond this matrix
        // come back null.
        var result = new CellMatrix(row2 - row1 + 1, column2 - column1 + 1);
        for (var i = 0; i < result._rows; i++)
            for (var j = 0; j < result._columns; j++)
                result[i, j] = this[i + row1, j + column1];
        return result;
    }

    public byte?[] GetRow(int row)
    {
        // This returns a copy, not a view. Unlike the indexer, a row past the end is not mapped to
        // null; Array.Copy throws.
        var result = new byte?[_columns];
        Array.Copy(_data, row * _columns, result, 0, _columns);
        return result;
    }

    /// <summary>Các giá trị khác null trong cột.</summary>
    public byte?[]? GetColumnValues(int column)
    {
        // Null comes back only for an out-of-range column or when there are no rows. Otherwise the
        // result may be empty, and row positions are lost because nulls are skipped.
        if (_columns <= column || _rows == 0)
            return null;

        var result = new List<byte?>();
        for (var i = 0; i < _rows; i++)
        {
            var value = this[i, column];
            if (value != null)
                result.Add(value);
        }
        return result.ToArray();
    }

    /// <summary>Quay về toàn null, giữ nguyên số hàng/cột.</summary>
    public void Clear() => _data = new byte?[_rows * _columns];

    public void AddRows(int count)
    {
        _rows += count;
        // Appending rows suits a row-major layout, so Array.Resize keeps every existing cell in
        // place; new cells are null.
        Array.Resize(ref _data, _rows * _columns);
    }

    /// <summary>Bỏ <paramref name="count"/> dòng cuối.</summary>
    public void RemoveLastRows(int count)
    {
        var newRows = _rows - count;
        // Removing more rows than exist changes nothing.
        if (newRows < 0)
            return;
        Array.Resize(ref _data, newRows * _columns);
        _rows = newRows;
    }

    /// <summary>Đổi số cột, giữ giá trị cũ nằm trong phạm vi cột mới.</summary>
    private void SetColumnCount(int newColumns)
    {
        // The length check lets an unchanged column count still rebuild data whose length does not
        // match rows × columns.
        if (newColumns < 0 || (newColumns == _columns && _data.Length == _rows * _columns))
            return;

        var newData = new byte?[_rows * newColumns];
        var copy = Math.Min(_columns, newColumns);
        // Rows are copied one by one because the stride changes: going from 2 to 3 columns moves
        // row 1 from offset 2 to 3. Dropped columns lose their values; added ones start null.
        for (var i = 0; i < _rows; i++)
            Array.Copy(_data, i * _columns, newData, i * newColumns, copy);
        _data = newData;
        _columns = newColumns;
    }

    /// <summary>Ghi this vào <paramref name="target"/> từ ô (fromRow,fromColumn).</summary>
    public void CopyTo(CellMatrix target, int fromRow, int fromColumn, bool cropColumn = false)
    {
        // The target gains rows as needed but never columns. Without cropColumn the caller must
        // keep fromColumn + ColumnCount within the target width.
        var extraRows = fromRow + _rows - target._rows;
        if (extraRows > 0)
            target.AddRows(extraRows);

        var columns = _columns;
        if (cropColumn && columns + fromColumn > target._columns)
            columns = target._columns - fromColumn;
        if (columns <= 0)
            return;

        for (var i = 0; i < _rows; i++)
            Array.Copy(_data, i * _columns, target._data, (fromRow + i) * target._columns + fromColumn, columns);
    }

    /// <summary>Ghi <paramref name="rowCount"/> dòng liên tiếp từ dòng <paramref name="fromRow"/> vào đầu <paramref name="target"/>.</summary>
    public void WriteTo(CellMatrix target, int fromRow, int fromColumn, int rowCount)
    {
        if (rowCount - target._rows > 0)
            target.AddRows(rowCount - target._rows);

        var columns = _columns;
        if (columns + fromColumn > target._columns)
            columns = target._columns - fromColumn;

        for (var i = 0; i < rowCount; i++)
            Array.Copy(_data, (i + fromRow) * _columns, target._data, i * target._columns, columns);
    }

    /// <summary>Bỏ các dòng toàn rỗng phía cuối.</summary>
    public void RemoveRedundantRows()
    {
        // This can remove every row when the matrix holds no values.
        while (_rows > 0 && IsRowEmpty(_rows - 1))
            RemoveLastRows(1);
    }

    private bool IsRowEmpty(int row)
    {
        var offset = row * _columns;
        for (var i = 0; i < _columns; i++)
        {
            if (_data[offset + i] != null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Xoá một ô rồi sắp lại cột. Khi cumulative, giá trị đầu của cột kế tiếp được kéo về cuối cột này
    /// (lặp đệ quy khi cột tiếp có dữ liệu).
    /// </summary>
    public void Remove(int row, int column, bool cumulative)
    {
        this[row, column] = null;
        SortColumn(column);
        // The cell freed at the bottom of this column takes the next column's top value, which is
        // then removed the same way. Values thus move back one place across all following columns,
        // and recursion can go as deep as the column count.
        if (cumulative && column + 1 < _columns)
        {
            var next = this[0, column + 1];
            if (next != null)
            {
                this[_rows - 1, column] = next;
                SortColumn(column);
                Remove(0, column + 1, cumulative);
            }
        }
    }

    /// <summary>Gán <paramref name="value"/> cho mọi ô null.</summary>
    public void ClearNullValue(byte value = 0)
    {
        for (var i = 0; i < _data.Length; i++)
            _data[i] ??= value;
    }

    /// <summary>Sắp tăng dần các giá trị khác null của cột lên đầu, phần còn lại là null.</summary>
    public void SortColumn(int column)
    {
        var values = new List<byte>(_rows);
        for (var i = 0; i < _rows; i++)
        {
            var value = this[i, column];
            if (value != null)
                values.Add(value.Value);
        }
        values.Sort();
        for (var i = 0; i < _rows; i++)
            this[i, column] = i < values.Count ? values[i] : null;
    }

    /// <summary>Ghi <paramref name="length"/> giá trị liên tiếp từ <paramref name="startValue"/> vào đầu cột.</summary>
    public void FillColumnData(int column, byte startValue, byte length)
    {
        for (byte i = 0; i < length; i++)
            this[i, column] = (byte)(startValue + i);
    }

    /// <summary>Ghi đè dữ liệu từ đầu bằng <paramref name="values"/>.</summary>
    public void SetValues(byte?[] values) => Array.Copy(values, 0, _data, 0, values.Length);

    /// <summary>Thêm một dòng ở cuối và chép <paramref name="rowData"/> vào.</summary>
    public void AppendRow(byte?[] rowData)
    {
        AddRows(1);
        // Extra entries in rowData are ignored; a shorter row leaves the rest null.
        Array.Copy(rowData, 0, _data, _data.Length - _columns, Math.Min(rowData.Length, _columns));
    }

    /// <summary>Đổi mọi ô null thành 0.</summary>
    public void ConvertNullToZero() => ClearNullValue(0);
}
