/*
 * Builds transfer packages from the sample groups with FrameBuilder and checks them. The V82
 * frames must decode back through ProgramReader to the same groups, settings and port map, with
 * row delays carried only when set. Group delays must sit where the V9 and V6 layouts point, and
 * locked, blank, short or foreign replies must be refused. Frames must be fixed in size, and
 * GlobalSettings must map to device bytes. Build always uses settings (60, 150) and a five-channel
 * default port map.
 */
using Calriro.Core.Models;
using Calriro.Core.Protocol;

namespace Calriro.Tests.Core;

public class ProtocolTests
{
    /// <summary>
    /// With lockReadBack set, reading the built program back throws ReadLockedException.
    /// </summary>
    private static TransferPackage Build(List<GroupModel> groups, bool lockReadBack = false) =>
        new FrameBuilder(groups, new GlobalSettings(60, 150), PortMap.CreateDefault(5), lockReadBack).BuildAll();

    [Fact]
    public void V82PackageReadsBackIntoTheSameGroups()
    {
        var groups = Samples.Groups();
        var package = Build(groups);
        // No sample effect sets Delays, so the package carries no row delay table.
        Assert.False(package.HasRowDelays);
        Assert.Equal(2, package.GroupCount);

        var read = ProgramReader.Decode(Samples.ReadFlashReply(package.V82))!;
        Samples.AssertSameEffects(groups, read.Groups);
        Assert.Equal(5, read.ChannelCount);
        Assert.Equal(new GlobalSettings(60, 150), read.Settings);
        // The port map travels in the ROM from byte 10.
        var map = PortMap.FromRom(read.Rom, 10, read.ChannelCount);
        Assert.Equal(PortMap.CreateDefault(5).ToMapData(), map.ToMapData());
    }

    [Fact]
    public void V82PackageWithRowDelayTableReadsBackTheRowDelays()
    {
        var groups = Samples.Groups();
        groups[0].Effects[0].Delays = [2, 7, 3, 9];
        var package = Build(groups);
        Assert.True(package.HasRowDelays);

        var read = ProgramReader.Decode(Samples.ReadFlashReply(package.V82))!;
        Samples.AssertSameEffects(groups, read.Groups);
        Assert.Equal(new byte[] { 2, 7, 3, 9 }, read.Groups[0].Effects[0].Delays);
        // Only the first effect was given Delays, so the second reads back null.
        Assert.Null(read.Groups[0].Effects[1].Delays);
        Assert.False(read.Groups[0].GroupDelay);
        Assert.True(read.Groups[1].GroupDelay);
    }

    [Fact]
    public void GroupDelaysAreCountedOnceEachGroup()
    {
        var groups = Samples.Groups();
        groups[0].Delays = new byte[6];
        groups[1].Delays = [9, 8, 7];
        var package = Build(groups);

        // V9: the second group's 24-bit offset, at header byte 7, points at its own delays.
        var v90 = package.V90.Skip(1).SelectMany(f => f.Skip(8).Take(FrameBuilder.PayloadSize)).ToArray();
        Assert.Equal(new byte[] { 9, 8, 7 }, v90.Skip(v90[7]).Take(3));

        // V6: data follows the 64-byte header from the first group's start address; each group's
        // delays follow its data, at the big-endian end address.
        var v60 = package.V60.Skip(1).SelectMany(f => f.Skip(7).Take(FrameBuilder.PayloadSize)).ToArray();
        // Turns the big-endian end address at bytes 10 and 11 into an index: minus the start
        // address at bytes 1 and 2, plus the 64 header bytes. The second group's 9, 8, 7 start at
        // that index.
        var end = 64 + (v60[10] << 8 | v60[11]) - (v60[1] << 8 | v60[2]);
        Assert.Equal(new byte[] { 9, 8, 7 }, v60.Skip(end).Take(3));
    }

    [Fact]
    public void LockedProgramIsRefused()
    {
        var package = Build(Samples.Groups(), lockReadBack: true);
        Assert.Throws<ProgramReader.ReadLockedException>(() => ProgramReader.Decode(Samples.ReadFlashReply(package.V82)));
    }

    [Fact]
    public void BlankFlashIsReported()
    {
        // The reply holds the two prefix bytes, a full ROM and 16 more bytes, with everything
        // after the prefix set to 0xFF.
        var reply = new byte[2 + ProgramReader.RomLength + 16];
        reply[0] = 0x88;
        reply[1] = 0x02;
        for (var i = 2; i < reply.Length; i++) reply[i] = 0xFF;
        Assert.Throws<ProgramReader.BlankFlashException>(() => ProgramReader.Decode(reply));
    }

    [Fact]
    public void ShortOrForeignReplyGivesNull()
    {
        var reply = Samples.ReadFlashReply(Build(Samples.Groups()).V82);
        // One byte more than the ROM is too short, and changing byte 1 makes the reply foreign;
        // both give null rather than an exception.
        Assert.Null(ProgramReader.Decode(reply.Take(ProgramReader.RomLength + 1).ToArray()));
        reply[1] = 0x01;
        Assert.Null(ProgramReader.Decode(reply));
    }

    [Fact]
    public void FramesCarryTheirSequenceAndPayload()
    {
        var frames = Build(Samples.Groups()).V82;
        Assert.All(frames, f => Assert.Equal(FrameBuilder.FrameSize, f.Length));
        // Checks that the first frame carries 10 at byte 12 and the second frame carries 1 at
        // bytes 2 and 3.
        Assert.Equal(10, frames[0][12]);
        Assert.Equal(1, frames[1][3]);
        Assert.Equal(1, frames[1][2]);
    }

    [Fact]
    public void GlobalSettingsBytes()
    {
        var max = new GlobalSettings(100, 200);
        // Brightness 100 and speed 200 give bytes 16 and 19, while 20 and 20 give 0 and 127, so
        // the speed byte falls as speed rises.
        Assert.Equal(16, max.BrightnessByte);
        Assert.Equal(19, max.SpeedByte);
        var min = new GlobalSettings(20, 20);
        Assert.Equal(0, min.BrightnessByte);
        Assert.Equal(127, min.SpeedByte);
        // Bytes made from (47, 100) read back as (45, 100), so brightness does not survive a round
        // trip exactly.
        Assert.Equal(new GlobalSettings(45, 100), GlobalSettings.FromDevice(new GlobalSettings(47, 100).SpeedByte, new GlobalSettings(47, 100).BrightnessByte));
    }
}
