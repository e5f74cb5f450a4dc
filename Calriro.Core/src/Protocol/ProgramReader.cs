using System.Linq;
using Calriro.Core.Models;

namespace Calriro.Core.Protocol;

/// <summary>Đọc/giải mã chương trình từ phản hồi Read Program.</summary>
public static class ProgramReader
{
    /// <summary>Số byte ROM trong phản hồi ReadProgram.</summary>
    public const int RomLength = 128;

    public sealed class ReadLockedException : Exception
    {
        public ReadLockedException() : base("Chương trình bị khoá đọc lại") { }
    }

    public sealed class BlankFlashException : Exception
    {
        public BlankFlashException() : base("Mạch chưa có chương trình") { }
    }

    /// <summary>
    /// Giải mã phản hồi Read Program: 2 byte đầu 0x88 0x02, tiếp theo là ROM rồi dữ liệu.
    /// Bộ giải mã được chọn theo ROM[4]; trả null khi phản hồi không hợp lệ hoặc phiên bản không hỗ trợ.
    /// </summary>
    public static ReadBackProgram? Decode(byte[] response)
    {
        // The response must hold the two header bytes and the full 128-byte ROM; the data section
        // after it may be empty.
        if (response.Length < RomLength + 2)
            return null;

        if (response[0] != 0x88 || response[1] != 0x02)
            return null;

        var flash = response.AsSpan(2, RomLength).ToArray();
        var data = response.AsSpan(RomLength + 2).ToArray();

        // Both bytes at 255 mean erased flash. This is checked before the version switch, so a
        // blank device throws instead of returning null.
        if (flash[3] == 255 && flash[4] == 255)
            throw new BlankFlashException();

        // Each decoder gets the data section after the ROM as its first argument and the ROM
        // itself as its second.
        return flash[4] switch
        {
            0 => DecodeV80(data, flash),
            10 => DecodeV82(data, flash),
            12 => DecodeV85(data, flash),
            _ => null,
        };
    }

    /// <summary>Đọc cài đặt chung từ ROM; byte 2 nằm trong khoảng 1-254 nghĩa là chương trình bị khoá đọc.</summary>
    private static GlobalSettings ReadSettings(byte[] rom)
    {
        var lockByte = rom[2];
        // Both 0 and 255 mean readable. The throw comes before any group is decoded.
        if (lockByte is > 0 and < 255)
            throw new ReadLockedException();

        return GlobalSettings.FromDevice(rom[0], rom[1]);
    }

    /// <summary>
    /// Giải mã định dạng 8.0: số kênh của group i tại flash[i], số hiệu ứng tại flash[i + 5],
    /// địa chỉ dữ liệu tại flash[i * 2 + 10..11], thông tin hiệu ứng từ byte 20 (5 byte mỗi hiệu ứng).
    /// </summary>
    public static ReadBackProgram DecodeV80(byte[] flash, byte[] rom)
    {
        var settings = ReadSettings(rom);
        var groupCount = rom[3];
        var channels = 0;
        var effectNumber = 0;
        var maxAddress = 0;
        var groups = new List<GroupModel>();

        // The group count comes from ROM byte 3. Effect records are numbered across all groups, so
        // the record index keeps running from one group to the next.
        for (var i = 0; i < groupCount; i++)
        {
            var columns = flash[i];
            channels += columns;
            var group = new GroupModel(columns);
            var effectCount = flash[i + 5];
            // The address is big-endian: bytes 0x01, 0x2C give 300.
            var address = flash[i * 2 + 10] * 256 + flash[i * 2 + 11];
            for (var j = 0; j < effectCount; j++)
            {
                var info = 20 + effectNumber * 5;
                effectNumber++;
                // The address advances by reference, so a group's effects are read back to back
                // from one start address. Names restart at "HU 1" in each group.
                group.Effects.Add(ReadEffect(flash, info, columns, ref address, "HU " + (j + 1)));
            }
            maxAddress = Math.Max(maxAddress, address);
            groups.Add(group);
        }

        // The end of the effect records also counts, so a program with no cell bytes still reports
        // its table size.
        maxAddress = Math.Max(maxAddress, 20 + effectNumber * 5);
        return new ReadBackProgram(groups, settings, channels, rom) { UsedBytes = RomLength + maxAddress };
    }

    /// <summary>
    /// Giải mã định dạng 8.2: mỗi group 5 byte (số kênh, số hiệu ứng, địa chỉ dữ liệu thấp/cao),
    /// thông tin hiệu ứng nằm ngay sau bảng group (5 byte mỗi hiệu ứng).
    /// </summary>
    public static ReadBackProgram DecodeV82(byte[] flash, byte[] rom)
    {
        var settings = ReadSettings(rom);
        var groupCount = rom[3];
        var channels = 0;
        for (var i = 0; i < groupCount; i++)
            channels += flash[i * 5];
        var groups = new List<GroupModel>();
        var effectNumber = 0;
        var maxAddress = 0;

        for (var i = 0; i < groupCount; i++)
        {
            var columns = flash[i * 5];
            var group = new GroupModel(columns);
            var effectCount = flash[i * 5 + 1];
            // Unlike 8.0 this is little-endian: low 0x2C at +2 and high 0x01 at +3 give 300.
            var address = flash[i * 5 + 3] * 256 + flash[i * 5 + 2];
            for (var j = 0; j < effectCount; j++)
            {
                // Records follow the 5-byte group table; with 3 groups the first record is at byte
                // 15.
                var info = groupCount * 5 + effectNumber * 5;
                effectNumber++;
                // Names run on across groups, so a second group's first effect may be "HU 4".
                group.Effects.Add(ReadEffect(flash, info, columns, ref address, "HU " + effectNumber));
            }
            maxAddress = Math.Max(maxAddress, address);
            groups.Add(group);
        }

        maxAddress = Math.Max(maxAddress, groupCount * 5 + effectNumber * 5);
        return new ReadBackProgram(groups, settings, channels, rom) { UsedBytes = RomLength + maxAddress };
    }

    /// <summary>Giải mã định dạng 8.5: như 8.2, thêm delay theo dòng của từng hiệu ứng.</summary>
    public static ReadBackProgram DecodeV85(byte[] flash, byte[] rom)
    {
        // Row delays are read after decoding because each delay run is as long as the row count of
        // an already decoded effect.
        var result = DecodeV82(flash, rom);

        // Đọc delay theo dòng từ con trỏ bảng delay (ROM 5-6).
        var usedBytes = Math.Max(result.UsedBytes, RomLength + ReadRowDelays(flash, rom, result.Groups));
        return result with { UsedBytes = usedBytes };
    }

    /// <summary>Đọc delay theo dòng (Effect.Delays) từ bảng con trỏ; trả về vị trí byte cuối đã dùng.</summary>
    private static int ReadRowDelays(byte[] flash, byte[] rom, IReadOnlyList<GroupModel> groups)
    {
        // The pointer is little-endian; 0 means the program has no row delays.
        var delayTable = rom[5] + rom[6] * 256;
        if (delayTable <= 0)
            return 0;

        // There is one 2-byte little-endian entry per effect, in group order then effect order.
        // The table end counts as used even if no entry points anywhere.
        var usedBytes = delayTable + groups.Sum(g => g.Effects.Count) * 2;
        var index = 0;
        foreach (var group in groups)
        {
            foreach (var effect in group.Effects)
            {
                var entry = delayTable + index * 2;
                index++;
                // A table cut off by the end of data stops reading, and the remaining effects keep
                // the shared delay.
                if (entry + 1 >= flash.Length)
                    return usedBytes;
                var offset = flash[entry] + flash[entry + 1] * 256;
                var rows = effect.Value.RowCount;
                // A zero offset, an effect without rows or a range past the data leaves that
                // effect on the shared delay.
                if (offset <= 0 || rows == 0 || offset + rows > flash.Length)
                    continue;
                effect.Delays = flash.AsSpan(offset, rows).ToArray();
                // One effect with row delays is enough to turn off the group-wide delay.
                group.GroupDelay = false;
                usedBytes = Math.Max(usedBytes, offset + rows);
            }
        }
        return usedBytes;
    }

    /// <summary>
    /// Đọc một hiệu ứng: số dòng tại flash[info + 3..4], mỗi ô là một nibble (cao trước, thấp sau),
    /// mỗi dòng bắt đầu ở byte mới. delay = flash[info], repeat = flash[info + 1], delay chuyển hiệu ứng = flash[info + 2].
    /// </summary>
    private static EffectModel ReadEffect(byte[] flash, int info, int columns, ref int address, string name)
    {
        // The row count is big-endian, with the high byte at info + 3 and the low byte at info +
        // 4.
        var rows = flash[info + 3] * 256 + flash[info + 4];
        var value = new CellMatrix(rows, columns);
        for (var i = 0; i < rows; i++)
        {
            // Each row starts on a fresh byte, so an odd column count leaves the last low nibble
            // unused: 3 columns use 2 bytes per row, as do 4. Cell values are always 0-15.
            var lowNibble = false;
            for (var j = 0; j < columns; j++)
            {
                var packed = flash[address];
                byte nibble;
                if (!lowNibble)
                {
                    lowNibble = true;
                    nibble = (byte)(packed >> 4); // nibble cao
                    // A last cell taken from a high nibble still moves on to the next byte.
                    if (j == columns - 1)
                        address++;
                }
                else
                {
                    lowNibble = false;
                    nibble = (byte)(packed & 15); // nibble thấp
                    address++;
                }
                value[i, j] = nibble;
            }
        }

        return new EffectModel(value)
        {
            Delay = flash[info],
            RepeatCount = flash[info + 1],
            DelaySwitchEffect = flash[info + 2],
            EffectName = name,
        };
    }
}
