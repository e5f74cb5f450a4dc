using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Hiệu ứng có sẵn: các ô được tính từ thuộc tính. Lần tính lại thất bại
/// (tham số không hợp lệ, tràn số, chỉ số ngoài khoảng) thì giữ giá trị cũ.
///
/// Thuộc tính có <see cref="DisplayNameAttribute"/> để sinh bảng tùy chọn từ
/// chính lớp này.
/// </summary>
public abstract class BuiltInEffect
{
    protected readonly int ColumnCount;

    private CellMatrix _value;

    protected BuiltInEffect(BuiltInEffectType type, int columnCount)
    {
        EffectType = type;
        ColumnCount = columnCount;
    }

    /// <summary>Mức sáng nền, 0..15.</summary>
    [DisplayName("Sáng nền")]
    [NumericRange(0, 15)]
    public byte Background { get; set; }

    /// <summary>Mức sáng, 0..15.</summary>
    [DisplayName("Mức sáng")]
    [NumericRange(0, 15)]
    public byte Brightness { get; set; } = 15;

    /// <summary>Độ trễ, 1..255.</summary>
    [DisplayName("Độ trễ")]
    [NumericRange(1, 255)]
    public byte Delay { get; set; } = 1;

    [Browsable(false)]
    public BuiltInEffectType EffectType { get; }

    [Browsable(false)]
    public CellMatrix Value => _value;

    /// <summary>Tính lại <see cref="Value"/>. Thoát giữa chừng để giữ giá trị cũ.</summary>
    public CellMatrix Generate()
    {
        // Without columns there is nothing to draw, so the previous matrix is returned unchanged.
        if (ColumnCount <= 0)
        {
            return _value;
        }
        try
        {
            // A null result means the parameters were rejected, and the previous matrix is kept.
            var result = GenerateCore();
            if (result is not null)
            {
                _value = result;
            }
        }
        catch (Exception e) when (e is OverflowException or IndexOutOfRangeException or ArgumentException)
        {
            // Tham số có thể còn ở giá trị tạm
        }
        return _value;
    }

    protected abstract CellMatrix? GenerateCore();

    /// <summary>
    /// Every cell starts at Background, so the effects only write the lit cells.
    /// </summary>
    protected CellMatrix CreateBackground(int rows) => new(rows, ColumnCount, Background);
}
