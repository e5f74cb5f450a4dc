/*
 * Tests the core model without any window. Every catalogue effect must generate an 8-column matrix
 * of levels 0 to 15, and effect settings must shape the rows. A rejected parameter must keep the
 * last matrix, and a group must convert to a sheet and back. Sheet edits must keep timing blocks
 * whole, playback must wrap across effects, and port maps must edit and round-trip through ROM
 * bytes. Samples.Groups supplies a two-group fixture that several tests share.
 */
using Calriro.Core.Editing;
using Calriro.Core.Effects;
using Calriro.Core.Models;

namespace Calriro.Tests.Core;

public class ModelTests
{
    /// <summary>
    /// Yields one theory case per catalogue item, passing its Type.
    /// </summary>
    public static IEnumerable<object[]> Catalog() => EffectCatalog.All.Select(i => new object[] { i.Type });

    [Theory]
    [MemberData(nameof(Catalog))]
    public void EveryCatalogEffectGeneratesAMatrix(BuiltInEffectType type)
    {
        var effect = EffectCatalog.Create(type, 8);
        Assert.Equal(type, effect.EffectType);
        var matrix = effect.Generate();
        Assert.NotNull(matrix);
        Assert.True(matrix.RowCount > 0);
        Assert.Equal(8, matrix.ColumnCount);
        // Null cells are counted as 0 for the range check.
        Assert.All(matrix.Data, v => Assert.InRange(v ?? 0, 0, 15));
    }

    [Fact]
    public void EffectRowsFollowTheirSettings()
    {
        // Step 3 ramps through every third level up to full brightness.
        var dimmer = (DimmerEffect)EffectCatalog.Create(BuiltInEffectType.SangDan, 1);
        dimmer.Step = 3;
        Assert.Equal(new byte?[] { 0, 3, 6, 9, 12, 15 }, dimmer.Generate().Data);

        // With five columns the first column still turns round in the second half.
        var alternate = EffectCatalog.Create(BuiltInEffectType.DimmerChanLe, 5).Generate();
        Assert.Equal((byte?)15, alternate[0, 0]);
        // Row 16 falls in the second half, where column 0 has gone from 15 down to 0.
        Assert.Equal((byte?)0, alternate[16, 0]);

        // A thick dot stops at the last column instead of running into the next row.
        var dot = (DotSweepEffect)EffectCatalog.Create(BuiltInEffectType.SangDiemTuTrai, 5);
        dot.Thickness = 3;
        Assert.Equal(new byte?[] { 0, 0, 0, 0, 15 }, dot.Generate().GetRow(4));
    }

    [Fact]
    public void RejectedParametersKeepThePreviousMatrix()
    {
        var effect = EffectCatalog.Create(BuiltInEffectType.SangDan, 4);
        var first = effect.Generate();
        effect.Background = 15;
        // Background 15 is not accepted, so Generate hands back the very same matrix instance as
        // before.
        Assert.Same(first, effect.Generate());
    }

    [Fact]
    public void SheetToModelAndBack()
    {
        var group = Samples.Groups()[0];
        var sheet = GroupComposer.ToSheet(group);
        Assert.Equal(6, sheet.RowCount);
        // The repeat column holds two spans, one per effect of the group.
        Assert.Equal(2, sheet.Spans.Count(s => s.Column == GroupSheet.RepeatColumn));

        var rebuilt = new GroupModel(3);
        GroupComposer.BuildEffects(sheet, rebuilt);
        Samples.AssertSameEffects([group], [rebuilt]);
        // Delays are per row: the four rows of the first effect get 2 and the two rows of the
        // second get 5.
        Assert.Equal(new byte[] { 2, 2, 2, 2, 5, 5 }, rebuilt.Delays);
    }

    [Fact]
    public void SheetEditsKeepBlocksTogether()
    {
        var sheet = GroupComposer.ToSheet(Samples.Groups()[0]);
        var lower = sheet.Cells.GetRow(4);
        // The two-row block moves above the four-row block.
        Assert.Equal((0, 2), sheet.MoveBlock(4, up: true, groupDelay: true));
        Assert.Equal(lower, sheet.Cells.GetRow(0));
        Assert.Equal((2, 4), sheet.GetBlock(3));

        // Deleting the moved two-row block leaves the four-row block starting at 0, and the timing
        // rows shrink in step.
        sheet.DeleteRows(0, 2);
        Assert.Equal(4, sheet.RowCount);
        Assert.Equal(4, sheet.Timing.RowCount);
        Assert.Equal((0, 4), sheet.GetBlock(0));
        Assert.Equal(2, sheet.SplitSpans(1, 3));
        // Once the split has run, row 1 is covered by no span.
        Assert.Null(sheet.FindSpan(1));
    }

    [Fact]
    public void PlaybackWrapsAcrossEffects()
    {
        var group = Samples.Groups()[0];
        // Lengths: 4 rows × delay 2 × 3 repeats = 24 ticks, then 2 rows × delay 5 = 10 ticks.
        Assert.Equal(group.Effects[1].Value.GetRow(0), group.GetPlayingRowData(24));
        // The whole cycle is 24 + 10 = 34 ticks, so tick 36 is tick 2 of the first effect; with
        // delay 2 that is its row 1.
        Assert.Equal(group.Effects[0].Value.GetRow(1), group.GetPlayingRowData(34 + 2));
    }

    [Fact]
    public void PortMapEditsAndMapData()
    {
        var map = PortMap.CreateDefault(3, 10);
        // With 3 channels over 10 ports, the default maps ports 0 to 2 to channels 0 to 2 and
        // marks the other seven 255.
        Assert.Equal(new byte[] { 0, 1, 2, 255, 255, 255, 255, 255, 255, 255 }, map.ToMapData().Take(10).ToArray());

        Assert.True(map.MoveSourceToTarget(0, 0, 1));   // port 4 joins channel 2
        Assert.Equal(2, map.Header[1]);
        Assert.Equal((byte)5, map.Source[0, 0]);
        Assert.True(map.MoveTargetToTarget(0, 0, 2));   // port 1 moves to channel 3
        Assert.Equal(0, map.Header[0]);
        // Ports 1 and 3 now map to channel index 1 and ports 0 and 2 to index 2, leaving channel
        // 1's header at 0.
        Assert.Equal(new byte[] { 2, 1, 2, 1 }, map.ToMapData().Take(4).ToArray());
        Assert.False(map.MoveTargetToTarget(5, 0, 1)); // an empty cell moves nothing

        // Places the map at byte 10 of a 120-byte buffer so FromRom must honour the offset.
        var rom = new byte[10 + 110];
        map.ToMapData().CopyTo(rom, 10);
        var back = PortMap.FromRom(rom, 10, 3, 10);
        Assert.Equal(map.ToMapData(), back.ToMapData());
        Assert.Equal(map.Header, back.Header);

        map.SetAllHeaders(2);
        // SetAllHeaders(2) gives each channel two ports in order, 0, 0, 1, 1, 2, 2, and marks the
        // rest 255.
        Assert.Equal(new byte[] { 0, 0, 1, 1, 2, 2, 255 }, map.ToMapData().Take(7).ToArray());
        Assert.True(map.MoveTargetToSource(1, 2));
        // Moving the target back to the source leaves the third channel with one port.
        Assert.Equal(new byte[] { 2, 2, 1 }, map.Header);
    }
}
