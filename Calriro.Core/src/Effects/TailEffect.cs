/*
 * Builds a falling brightness profile from Brightness down to Background, and Render repeats it as
 * several runners that move one column per row. Subclasses call ComputeTail, then ClampTail, then
 * Render. ComputeTail writes its corrected values back into Background and TailLength.
 */
using System.ComponentModel;
using Calriro.Core.Models;

namespace Calriro.Core.Effects;

/// <summary>
/// Mẫu dùng chung cho sao băng và sóng: một chuỗi giá trị theo luật giảm dần,
/// rồi nhân bản theo số điểm chạy và khoảng cách.
/// </summary>
public abstract class TailEffect : BuiltInEffect
{
    protected TailEffect(BuiltInEffectType type, int columnCount, byte background, byte brightness,
        int spacing, int runners, int tailLength)
        : base(type, columnCount)
    {
        Background = background;
        Brightness = brightness;
        Spacing = spacing;
        Runners = runners;
        TailLength = tailLength;
    }

    [DisplayName("Dài đuôi"), NumericRange(0, 15)]
    public int TailLength { get; set; }

    [DisplayName("Điểm chạy"), NumericRange(0, 15)]
    public int Runners { get; set; }

    protected int Spacing { get; }

    protected List<int> ComputeTail()
    {
        var tail = new List<int>();
        if (Brightness < Background) Background = 0;
        // A tail longer than the brightness range is cut to the range, and the shorter value stays
        // in TailLength.
        if (Brightness - Background < TailLength) TailLength = Brightness - Background;

        var range = Brightness - Background;
        // With 15 over 0 and TailLength 8, step 15/7 = 2, which yields 15, 13, 11, 9, 7, 5, 3, 1,
        // 0.
        var step = TailLength == 1 ? range / TailLength : range / (TailLength - 1);
        if (TailLength > 1)
        {
            for (var index = 0; index <= TailLength; index++)
                tail.Add(index == TailLength ? Background : Brightness - index * step);
            // If the level before Background is more than twice the step, the step grows by one
            // and the loop stops before a level drops below the step. For example, TailLength 9
            // first gets step 1, then step 2, giving 15, 13, 11, 9, 7, 5, 3, 0.
            if (tail[^2] / step > 2)
            {
                step++;
                tail.Clear();
                for (var index = 0; index <= TailLength; index++)
                {
                    if (Brightness - index * step < step) break;
                    tail.Add(index == TailLength ? Background : Brightness - index * step);
                }
                tail.Add(Background);
            }
        }
        else
        {
            tail.Add(Brightness);
        }
        return tail;
    }

    protected static void ClampTail(List<int> tail)
    {
        // An empty profile becomes a single level-15 cell; levels above 15 become 15 and negative
        // levels become 1.
        if (tail.Count == 0)
        {
            tail.Add(15);
            return;
        }
        for (var index = 0; index < tail.Count; index++)
        {
            if (tail[index] > 15) tail[index] = 15;
            if (tail[index] < 0) tail[index] = 1;
        }
    }

    /// <summary>Nhân bản biên dạng thành nhiều hàng và chèn khoảng tắt.</summary>
    protected CellMatrix? Render(List<int> tail, bool leftToRight)
    {
        var columns = ColumnCount;
        // Makes room for the last runner's final tail cell to reach the far column. For example,
        // 10 columns, a 9-level tail, 3 runners and spacing 0 give 9 + 27 = 36 rows.
        var length = columns - 1 + tail.Count * Runners + Spacing * (Runners - 1);
        if (length < 0) return null;
        var value = CreateBackground(length);
        for (var runner = 0; runner < Runners; runner++)
        {
            var offset = tail.Count * runner + Spacing * runner;
            for (var phase = 0; phase < columns; phase++)
            {
                var column = leftToRight ? phase : columns - 1 - phase;
                for (var row = 0; row < tail.Count; row++)
                    value[offset + row + phase, column] = (byte)tail[row];
            }
        }
        return value;
    }
}
