/*
 * Builds fixed sample data for the core tests. Groups assembles two groups from Effect, which
 * fills each cell matrix with a repeatable pattern so that a saved and reloaded copy can be
 * compared cell by cell. ReadFlashReply rebuilds a board's reply from the frames it was sent, and
 * AssertSameEffects compares two group lists effect by effect.
 */
using Calriro.Core.Models;
using Calriro.Core.Protocol;

namespace Calriro.Tests.Core;

/// <summary>Groups and board replies the core tests share.</summary>
internal static class Samples
{
    /// <summary>Two groups: three columns with two effects, and two columns with one.</summary>
    public static List<GroupModel> Groups()
    {
        var first = new GroupModel(3);
        first.Effects.Add(Effect(3, 4, delay: 2, repeat: 3, seed: 1));
        first.Effects.Add(Effect(3, 2, delay: 5, repeat: 1, seed: 7));
        var second = new GroupModel(2);
        second.Effects.Add(Effect(2, 3, delay: 1, repeat: 2, seed: 3));
        return [first, second];
    }

    public static EffectModel Effect(int columns, int rows, int delay, int repeat, int seed)
    {
        // CellMatrix takes rows first and columns second, which is the reverse of this method's
        // parameter order.
        var cells = new CellMatrix(rows, columns);
        // Each cell is set to (i*5+seed)%16, so every value stays between 0 and 15. For example,
        // seed 1 gives 1, 6, 11 and then 0 for the first four cells.
        for (var i = 0; i < cells.Data.Length; i++)
            cells.Data[i] = (byte)((i * 5 + seed) % 16);
        return new EffectModel(cells) { Delay = delay, RepeatCount = repeat };
    }

    /// <summary>What a board answers to ReadFlash after it took these frames: 0x88 0x02, ROM, payload.</summary>
    public static byte[] ReadFlashReply(IReadOnlyList<byte[]> frames)
    {
        var reply = new List<byte> { 0x88, 0x02 };
        // The first frame contributes every byte from RomOffset onward.
        reply.AddRange(frames[0].Skip(FrameBuilder.RomOffset));
        foreach (var frame in frames.Skip(1))
            reply.AddRange(frame.Skip(8).Take(FrameBuilder.PayloadSize));
        return reply.ToArray();
    }

    public static void AssertSameEffects(IReadOnlyList<GroupModel> expected, IReadOnlyList<GroupModel> actual)
    {
        Assert.Equal(expected.Count, actual.Count);
        for (var g = 0; g < expected.Count; g++)
        {
            Assert.Equal(expected[g].ColumnCount, actual[g].ColumnCount);
            Assert.Equal(expected[g].Effects.Count, actual[g].Effects.Count);
            for (var e = 0; e < expected[g].Effects.Count; e++)
            {
                var want = expected[g].Effects[e];
                var got = actual[g].Effects[e];
                Assert.Equal(want.Value.Data, got.Value.Data);
                Assert.Equal(want.RepeatCount, got.RepeatCount);
                // Only the first row's delay is compared, so a difference in a later row's delay
                // passes this check.
                Assert.Equal(want.RowDelay(0), got.RowDelay(0));
            }
        }
    }
}
