/*
 * Turns a list of groups, the global settings and an optional port map into lists of fixed-size
 * byte frames for four controller formats. Each V8x and V90 builder assembles one payload of
 * header bytes followed by packed LED rows, then Frame splits it into numbered frames behind a ROM
 * frame built from the settings. V82 may append a per-row delay table, V90 puts each group's delay
 * bytes ahead of its rows, and V60 uses its own 135-byte layout with absolute addresses. The
 * builders only read the constructor inputs and keep no state between calls, so they can be called
 * in any order.
 */
using Calriro.Core.Models;

namespace Calriro.Core.Protocol;

/// <summary>
/// Holds the V60, V80, V82 and V90 transfer frames built from one set of groups.
/// </summary>
public sealed record TransferPackage(
    IReadOnlyList<byte[]> V60,
    IReadOnlyList<byte[]> V80,
    IReadOnlyList<byte[]> V82,
    IReadOnlyList<byte[]> V90)
{
    /// <summary>Returns one byte-compatible transfer package without rebuilding it.</summary>
    public IReadOnlyList<byte[]> For(HardwareMode mode) => mode switch
    {
        HardwareMode.V60 => V60,
        HardwareMode.V80 => V80,
        HardwareMode.V90 => V90,
        _ => V82
    };
    /// <summary>Groups stored in the serial ROM frame.</summary>
    public int GroupCount => V80.Count > 0 ? V80[0][11] : 0;
    /// <summary>True whenever any packaged group supplies optional row timing.</summary>
    public bool HasRowDelays { get; init; }
}

/// <summary>
/// Serialises groups into the controller transfer formats.
/// ROM byte 12 holds the package format marker; when a row delay table is
/// present, bytes 13-15 hold its offset and the effect count.
/// Read-back lock, when enabled, occupies offset 10.
/// </summary>
public sealed class FrameBuilder(
    IReadOnlyList<GroupModel> groups,
    GlobalSettings settings,
    PortMap portMap,
    bool lockReadBack = false)
{
    /// <summary>Standard 136-byte ROM and data frame size.</summary>
    public const int FrameSize = 136;
    /// <summary>Legacy 135-byte V6 frame size.</summary>
    public const int FrameSizeV6 = 135;
    /// <summary>Decoded payload bytes carried by each standard data frame.</summary>
    public const int PayloadSize = 128;

    /// <summary>ROM frame offset of byte 8, the speed field.</summary>
    public const int RomOffset = 8;

    /// <summary>V80 and V82 package marker at ROM offset 12.</summary>
    private const byte RomFormatV8 = 10;
    /// <summary>Standard V90 firmware package marker at ROM offset 12.</summary>
    private const byte RomFormatV9 = 11;
    /// <summary>V82 package marker when a row delay table is present.</summary>
    private const byte RomFormatRowDelay = 12;
    /// <summary>External V6 base-address constant supplied by the Calriro protocol.</summary>
    private const int BaseAddressV6 = 35136;

    /// <summary>Builds every transfer package.</summary>
    public TransferPackage BuildAll() => new(BuildV60(), BuildV80(), BuildV82(), BuildV90())
    {
        HasRowDelays = groups.Any(g => g.Effects.Any(e => e.HasRowDelays))
    };
    /// <summary>Builds V80 transfer packages.</summary>
    public List<byte[]> BuildV80()
    {
        // The header's group offsets count from the start of the combined payload, so the LED data
        // must follow the header directly with nothing in between.
        byte[] header = HeaderV80();
        byte[] data = LedData();
        return Frame(RomFormatV8, [.. header, .. data]);
    }
    /// <summary>Builds V82 transfer packages.</summary>
    public List<byte[]> BuildV82()
    {
        byte[] header = HeaderV82();
        byte[] data = LedData();
        // This is the payload position where the delay table will begin. For example, two groups
        // with three effects give a 10 + 15 = 25-byte header; with 300 data bytes the table starts
        // at 325.
        int dataOffset = header.Length + data.Length;
        byte[] table = BuildRowDelayTable(dataOffset);
        // The table is empty when no effect has row delays or when it would not fit within 16-bit
        // offsets. In that case the ROM carries the plain V8 marker.
        if (table.Length > 0)
        {
            return Frame(RomFormatRowDelay, [.. header, .. data, .. table], dataOffset);
        }

        return Frame(RomFormatV8, [.. header, .. data]);
    }
    /// <summary>Builds V90 transfer packages.</summary>
    public List<byte[]> BuildV90()
    {
        // V90 uses 3-byte effect entries, and its group offsets include each group's delay bytes.
        // This matches LedDataWithDelays, which writes those delays before the rows.
        byte[] header = HeaderV90();
        byte[] data = LedDataWithDelays();
        return Frame(RomFormatV9, [.. header, .. data]);
    }
    /// <summary>
    /// Returns the ROM frame followed by one 136-byte frame per 128 payload bytes. The last frame
    /// is zero-padded. A 300-byte payload gives frames 1 to 3 holding 128, 128 and 44 bytes, four
    /// arrays in all. An empty payload gives only the ROM frame.
    /// </summary>
    private List<byte[]> Frame(byte romFormat, byte[] payload, int rowDelayOffset = 0)
    {
        byte[] rom = BuildRom();
        rom[12] = romFormat;
        // Only the V82 row-delay path passes a nonzero offset. The offset 325 is stored
        // little-endian as 0x45, 0x01. Byte 15 counts every effect, matching the one pointer pair
        // per effect in BuildRowDelayTable.
        if (rowDelayOffset > 0)
        {
            rom[13] = (byte)rowDelayOffset;
            rom[14] = (byte)(rowDelayOffset >> 8);
            rom[15] = (byte)groups.Sum(g => g.Effects.Count);
        }
        var result = new List<byte[]> { rom };
        int position = 0;
        int sequence = 1;
        while (position < payload.Length)
        {
            byte[] frame = new byte[FrameSize];
            frame[0] = 0xAA;               // Frame start
            frame[1] = 0;                   // Subcontroller address
            frame[2] = 1;                   // Ordinary transfer command
            // The sequence starts at 1 and is stored little-endian in bytes 3 and 4.
            frame[3] = (byte)sequence;
            frame[4] = (byte)(sequence >> 8);
            Array.Copy(payload, position, frame, 8, Math.Min(PayloadSize, payload.Length - position));
            result.Add(frame);
            position += PayloadSize;
            sequence++;
        }
        return result;
    }
    /// <summary>The 136-byte ROM frame that comes first, ahead of the data frames.</summary>
    public byte[] BuildRom()
    {
        // Bytes not set here stay zero. Frame later overwrites byte 12 and, with a delay table,
        // bytes 13 to 15.
        var data = new byte[FrameSize];
        data[0]  = 0xAA;              // Frame start
        data[8] = settings.SpeedByte;   // Second running speed
        data[9] = settings.BrightnessByte; // Brightness
        data[10] = lockReadBack ? (byte)1 : (byte)0; // 1 locks read-back
        data[11] = (byte)groups.Count;  // Group count
        data[17] = 1;                  // Chars by areas
        // The map runs from byte 18 to the end of the frame, leaving 118 slots.
        WriteMap(data, 18);
        return data;
    }
    /// <summary>Writes the display-order indexes from <paramref name="start"/>
    /// and fills the rest of the frame with 255.</summary>
    internal void WriteMap(byte[] data, int start)
    {
        if (portMap is not null)
        {
            // With a port map its bytes are copied as they are. A map longer than the remaining
            // space makes Array.Copy throw.
            var map = portMap.ToMapData();
            Array.Copy(map, 0, data, start, map.Length);
            for (int i = start + map.Length; i < data.Length; i++)
            {
                data[i] = 255;
            }
            return;
        }
        // Without a map the order is the identity over all columns of all groups. For example,
        // three 8-column groups at start 18 put 0 to 23 into bytes 18 to 41 and 255 into bytes 42
        // to 135.
        int columns = groups.Sum(g => g.ColumnCount);
        for (int i = 0; i < columns && start + i < data.Length; i++)
        {
            data[start + i] = (byte)i;
        }
        // When the columns overrun the frame, this loop starts past the end and writes nothing.
        for (int i = columns + start; i < data.Length; i++)
        {
            data[i] = 255;
        }
    }
    private byte[] HeaderV80()
    {
        // The 20-byte header has room for five groups: column counts in bytes 0 to 4, effect
        // counts in 5 to 9, and big-endian 16-bit data offsets in 10 to 19. Groups past the fifth
        // get no entry.
        int groupCount = Math.Min(groups.Count, 5);
        var header = new byte[20];
        // The first group's rows start after the header and the 5-byte entries. For groups with 2
        // and 1 effects this is 20 + 15 = 35.
        int dataOffset = 20 + groups.Sum(g => g.Effects.Count) * 5;
        for (int i = 0; i < groupCount; i++)
        {
            GroupModel group = groups[i];
            header[i] = (byte)group.ColumnCount;
            header[i + 5] = (byte)group.Effects.Count;
            header[i * 2 + 10] = (byte)(dataOffset >> 8);
            header[i * 2 + 11] = (byte)dataOffset;
            // Advancing by the packed size makes each next offset point just past the previous
            // group's rows.
            dataOffset += GroupSize(group);
        }
        var table = new byte[groups.Sum(g => g.Effects.Count) * 5];
        {
            int o = 0;
            for (int i = 0; i < groupCount; i++)
            {
                foreach (var effect in groups[i].Effects)
                {
                    // The raw RepeatCount is used here, whereas V82 and V90 use EffectiveRepeat.
                    WriteEffectInfo(table, o++ * 5, effect, effect.RepeatCount);
                }
            }
        }
        return [.. header, .. table];
    }
    /// <summary>Writes the v8 header.</summary>
    private byte[] HeaderV82()
    {
        // Each group gets 5 bytes: column count, effect count, then a 24-bit little-endian payload
        // offset.
        int groupCount = groups.Count;
        var info = new byte[groupCount * 5];
        int effectCount = groups.Sum(g => g.Effects.Count);
        var table = new byte[effectCount * 5];
        // Offsets count from the payload start, so the first group's rows follow the info and
        // effect tables. For two groups with three effects that is 10 + 15 = 25.
        int dataOffset = info.Length + table.Length;
        for (int i = 0; i < groupCount; i++)
        {
            GroupModel group = groups[i];
            info[i * 5] = (byte)group.ColumnCount;
            info[i * 5 + 1] = (byte)group.Effects.Count;
            WriteAddress24(info, i * 5 + 2, dataOffset);
            dataOffset += GroupSize(group);
        }

        int writeIndex = 0;
        foreach (var group in groups)
        {
            foreach (var effect in group.Effects)
            {
                WriteEffectInfo(table, writeIndex++ * 5, effect,
                    EffectiveRepeat(effect));
            }
        }
        return [.. info, .. table];
    }
    private byte[] HeaderV90()
    {
        int groupCount = groups.Count;
        var info = new byte[groupCount * 5];
        int effectCount = groups.Sum(g => g.Effects.Count);
        // Each effect entry is 3 bytes: the row count high and low, then the effective repeat.
        // There is no delay field, since V90 timing travels in the group delay bytes.
        var table = new byte[effectCount * 3];
        int dataOffset = info.Length + table.Length;
        for (int i = 0; i < groupCount; i++)
        {
            GroupModel group = groups[i];
            info[i * 5] = (byte)group.ColumnCount;
            info[i * 5 + 1] = (byte)group.Effects.Count;
            WriteAddress24(info, i * 5 + 2, dataOffset);
            // The group's delay bytes are counted because LedDataWithDelays places them ahead of
            // the group's rows.
            dataOffset += GroupSizeWithDelays(group);
        }
        int writeIndex = 0;
        foreach (var group in groups)
        {
            foreach (var effect in group.Effects)
            {
                int rows = effect.Value.RowCount;
                table[writeIndex * 3]     = (byte)(rows / 256);
                table[writeIndex * 3 + 1] = (byte)(rows % 256);
                table[writeIndex * 3 + 2] = (byte)EffectiveRepeat(effect);
                writeIndex++;
            }
        }
        return [.. info, .. table];
    }

    /// <summary>
    /// A single-row effect always reports a repeat of 1.
    /// </summary>
    private static int EffectiveRepeat(EffectModel effect) =>
        effect.Value.RowCount == 1 ? 1 : effect.RepeatCount;
    /// <summary>
    /// Writes a 5-byte entry: first-row delay, repeat, switch delay, and the big-endian row count.
    /// For example, 300 rows become 0x01, 0x2C.
    /// </summary>
    private static void WriteEffectInfo(byte[] info, int offset,
        EffectModel effect, int repeat)
    {
        int rowCount = effect.Value.RowCount;
        info[offset]     = effect.RowDelay(0);
        info[offset + 1] = (byte)repeat;
        info[offset + 2] = (byte)effect.DelaySwitchEffect;
        info[offset + 3] = (byte)(rowCount >> 8);
        info[offset + 4] = (byte)rowCount;
    }
    /// <summary>Builds the row timing table appended after V82 row data.</summary>
    private byte[] BuildRowDelayTable(int tableOffset)
    {
        // The table holds one 2-byte little-endian pointer per effect across all groups, in header
        // order, followed by the delay bytes of the effects that have row delays. Effects without
        // delays keep pointer 0.
        var effects = groups.SelectMany(g => g.Effects).Where(e => e.HasRowDelays)
            .ToList();
        if (effects.Count == 0) return [];
        int pairCount = groups.Sum(g => g.Effects.Count);
        // The table is dropped when its end would pass 65535, because the pointers and the ROM
        // offset hold only 16 bits.
        if (tableOffset + pairCount * 2 + effects.Sum(e => e.Value.RowCount) > ushort.MaxValue)
            return [];
        var pointers = new byte[pairCount * 2];
        var delays = new List<byte>();
        int pair = 0;
        foreach (var group in groups)
        foreach (var effect in group.Effects)
        {
            if (effect.HasRowDelays)
            {
                // This is the absolute payload position of this effect's first delay. With offset
                // 325 and three effects the pointers take 6 bytes, so the first delaying effect
                // points to 331.
                int pointer = tableOffset + pointers.Length + delays.Count;
                pointers[pair * 2] = (byte)pointer;
                pointers[pair * 2 + 1] = (byte)(pointer >> 8);
                for (int row = 0; row < effect.Value.RowCount; row++)
                    delays.Add(Math.Max((byte)1, effect.RowDelay(row)));
            }
            // The index advances for every effect, so each pointer pair lines up with that
            // effect's header entry.
            pair++;
        }

        return [.. pointers, .. delays];
    }
    /// <summary>
    /// Stores the low 24 bits little-endian. Any higher bits are dropped.
    /// </summary>
    private static void WriteAddress24(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)value;
        buffer[offset + 1] = (byte)(value >> 8);
        buffer[offset + 2] = (byte)(value >> 16);
    }
    /// <summary>
    /// Two cells share a byte, so odd column counts round up. For example, 5 columns by 10 rows
    /// take 3 × 10 = 30 bytes.
    /// </summary>
    private static int EffectSize(EffectModel effect) => effect.Value.RowCount * ((effect.Columns + 1) / 2);
    private static int GroupSize(GroupModel group)
    {
        int size = 0;
        foreach (var effect in group.Effects) size += EffectSize(effect);
        return size;
    }
    /// <summary>
    /// A null Delays counts as zero bytes.
    /// </summary>
    private static int GroupSizeWithDelays(GroupModel group) => GroupSize(group) + (group.Delays?.Length ?? 0);
    private byte[] LedData()
    {
        // The capacity is pre-sized to the exact packed length that the header offsets assume.
        var result = new List<byte>(groups.Sum(GroupSize));
        foreach (var group in groups) AppendGroupData(result, group);
        return result.ToArray();
    }
    /// <summary>Builds V90 payload: each group has delays first, then effect rows.</summary>
    private byte[] LedDataWithDelays()
    {
        var result = new List<byte>();
        foreach (var group in groups)
        {
            result.AddRange(group.Delays ?? []);
            AppendGroupData(result, group);
        }
        return result.ToArray();
    }

    /// <summary>
    /// Packs each row of each effect two cells per byte, with the even column in the high nibble.
    /// </summary>
    private static void AppendGroupData(List<byte> buffer, GroupModel group)
    {
        foreach (var effect in group.Effects)
        {
            var matrix = effect.Value;
            int columns = effect.Columns;
            for (int row = 0; row < matrix.RowCount; row++)
            for (int col = 0; col < columns; col += 2)
            {
                // Empty cells encode as 0.
                byte high = matrix[row, col] ?? 0, low = matrix[row, col + 1] ?? 0;
                buffer.Add((byte)((high << 4) | low));
            }
        }
    }

    /// <summary>Builds the legacy V6 transfer frames.</summary>
    public List<byte[]> BuildV60()
    {
        // Group data is built first because HeaderV6 needs each group's length to compute
        // addresses.
        var data = new byte[groups.Count][];
        for (int i = 0; i < groups.Count; i++)
        {
            data[i] = DataV6(groups[i]);
        }

        // The payload is the 64-byte header, then each group's data followed by its delays. With
        // more than five groups the header is empty and the data comes first.
        var payload = new List<byte>(HeaderV6(data));
        for (int i = 0; i < groups.Count; i++)
        {
            payload.AddRange(data[i]);
            payload.AddRange(groups[i].Delays ?? []);
        }

        var result = new List<byte[]> { BuildRomV6() };
        int position = 0;
        int sequence = 1;
        // V6 frames are 135 bytes with marker 50 in byte 1. A one-byte sequence sits at byte 5 and
        // up to 128 payload bytes fill offsets 7 to 134.
        while (position < payload.Count)
        {
            var frame = new byte[FrameSizeV6];
            frame[0] = 0xAA;
            frame[1] = 50;
            frame[5] = (byte)sequence;
            int length = Math.Min(PayloadSize, payload.Count - position);
            payload.CopyTo(position, frame, 7, length);
            result.Add(frame);
            position += PayloadSize;
            sequence++;
        }
        return result;
    }

    /// <summary>The 135-byte V6 ROM frame.</summary>
    public byte[] BuildRomV6()
    {
        var data = new byte[FrameSizeV6];
        data[0] = 0xAA; data[1] = 50;
        // Unlike BuildRom, brightness comes before speed here, at bytes 7 and 9.
        data[7] = settings.BrightnessByte;
        data[8] = 1;
        data[9] = settings.SpeedByte;
        var map = portMap?.ToMapData();
        // Writes 100 one-based entries in bytes 15 to 114. The first 64 come from the map plus one
        // when a map exists, and the rest are identity.
        for (int i = 0; i < 64; i++)
            data[i + 15] = map is null ? (byte)(i + 1) : (byte)(map[i] + 1);
        for (int i = 64; i < 100; i++) data[i + 15] = (byte)(i + 1);
        return data;
    }

    private byte[] HeaderV6(byte[][] groupData)
    {
        // More than five groups yields an empty header.
        if (groups.Count > 5) return [];
        // Each group takes 7 big-endian bytes: columns, start address, end-of-data address, and
        // delay length. Byte 35 accumulates the total column count.
        var header = new byte[64];
        for (int i = 0; i < groups.Count; i++)
        {
            GroupModel group = groups[i];
            int delayLength = group.Delays?.Length ?? 0;
            header[35] += (byte)group.ColumnCount;
            // The address is the base plus all earlier groups' data and delay lengths. For
            // example, if group 0 has 200 data bytes and 10 delays, group 1 starts at 35136 + 210
            // = 35346.
            int address = BaseAddressV6;
            for (int previous = 0; previous < i; previous++)
            {
                address += groupData[previous].Length + (groups[previous].Delays?.Length ?? 0);
            }
            int nextAddress = groupData[i].Length + address;
            header[i * 7] = (byte)group.ColumnCount;
            header[i * 7 + 1] = (byte)(address >> 8); header[i * 7 + 2] = (byte)address;
            header[i * 7 + 3] = (byte)(nextAddress >> 8); header[i * 7 + 4] = (byte)nextAddress;
            header[i * 7 + 5] = (byte)(delayLength >> 8); header[i * 7 + 6] = (byte)delayLength;
        }
        return header;
    }

    private static byte[] DataV6(GroupModel group)
    {
        // The buffer size is half the delay count times the column count, rounded up. For example,
        // 4 delays by 5 columns give 20 cells, which is 10 bytes.
        int length = ((group.Delays?.Length ?? 0) * group.ColumnCount) is var raw && raw % 2 == 0 ? raw / 2 : raw / 2 + 1;
        var data = new byte[length];
        int position = 0;
        foreach (var effect in group.Effects)
        {
            // Nibble pairing restarts for each effect, while the position carries on.
            bool lowNibbleFilled = false;
            foreach (byte? nullableColor in effect.Value.Data)
            {
                // A null cell, or running past the buffer, replaces the whole group with a single
                // zero byte.
                if (!nullableColor.HasValue || position >= data.Length)
                    return new byte[1];
                byte color = nullableColor.Value;
                if (!lowNibbleFilled)
                {
                    lowNibbleFilled = true;
                    data[position] |= color;
                }
                else
                {
                    lowNibbleFilled = false;
                    data[position] |= (byte)(data[position] + color * 16);
                    position++;
                }
            }
        }
        return data;
    }
}
