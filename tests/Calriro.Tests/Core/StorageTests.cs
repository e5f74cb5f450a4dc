/*
 * Checks that ProjectSerializer keeps groups, effects, names and row delays through project files,
 * group files, cell clip text and the V6 project format. It also checks that malformed text either
 * throws the expected exceptions or yields null, and that NaturalComparer orders numbered names by
 * value. Tests that write files use a temporary path and delete it in finally.
 */
using System.Text;
using System.Text.Json;
using Calriro.Core.Models;
using Calriro.Core.Storage;

namespace Calriro.Tests.Core;

public class StorageTests
{
    [Fact]
    public void ProjectSavedAndLoadedKeepsGroups()
    {
        var groups = Samples.Groups();
        groups[0].GroupName = "Cửa";
        // Delays are set on the second effect and checked directly after loading, because
        // AssertSameEffects compares only the first row's delay.
        groups[0].Effects[1].Delays = [4, 9];
        var path = Path.GetTempFileName();
        try
        {
            ProjectSerializer.SaveProject(path, groups);
            // The file is enciphered, not plain JSON.
            Assert.DoesNotContain("Effects", Encoding.Unicode.GetString(File.ReadAllBytes(path)));
            var loaded = ProjectSerializer.LoadProject(path);
            Samples.AssertSameEffects(groups, loaded);
            Assert.Equal("Cửa", loaded[0].GroupName);
            Assert.Equal(new byte[] { 4, 9 }, loaded[0].Effects[1].Delays);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void GroupFileRoundTrip()
    {
        var group = Samples.Groups()[1];
        var loaded = ProjectSerializer.DecodeGroupFile(ProjectSerializer.EncodeGroupFile(group));
        Samples.AssertSameEffects([group], [loaded]);
    }

    [Fact]
    public void CellsClipKeepsEmptyCells()
    {
        var cells = new CellMatrix(2, 3);
        cells[0, 1] = 7;
        cells[1, 2] = 15;
        // The null-forgiving operator is needed because DeserializeCells returns null on bad
        // input, as BadJsonIsRefused shows.
        var back = ProjectSerializer.DeserializeCells(ProjectSerializer.SerializeCells(cells))!;
        Assert.Equal(cells.Data, back.Data);
        Assert.Equal(3, back.ColumnCount);
    }

    [Fact]
    public void V6ProjectIsRead()
    {
        // The text holds one group with four values and two delays. LoadV6Project is expected to
        // return those delays in RowDelays, beside the group.
        const string text = "{\"GroupCount\":1,\"Data\":[{\"SoCot\":2,\"SoHang\":2,\"Value\":[1,2,3,4],\"Delay\":[5,6]}]}";
        var path = Path.GetTempFileName();
        try
        {
            // The file is written as text enciphered with V6Key, which is the form LoadV6Project
            // reads.
            File.WriteAllText(path, XorCipher.Apply(text, XorCipher.V6Key));
            var group = Assert.Single(ProjectSerializer.LoadV6Project(path));
            Assert.Equal(2, group.Group.ColumnCount);
            Assert.Equal(new byte?[] { 1, 2, 3, 4 }, group.Group.Effects[0].Value.Data);
            Assert.Equal(new byte[] { 5, 6 }, group.RowDelays);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void BadJsonIsRefused()
    {
        Assert.ThrowsAny<JsonException>(() => ProjectSerializer.DeserializeGroups("[{\"ColumnCount\":"));
        // "{}" is valid JSON but not a group list, so it raises InvalidDataException rather than a
        // JsonException. An array given where a single group is expected is refused the same way.
        Assert.Throws<InvalidDataException>(() => ProjectSerializer.DeserializeGroups("{}"));
        Assert.Throws<InvalidDataException>(() => ProjectSerializer.DeserializeGroup("[]"));
        // A clip that is not a cells object, or is broken, gives null rather than an exception.
        Assert.Null(ProjectSerializer.DeserializeCells("{\"RowCount\":1}"));
        Assert.Null(ProjectSerializer.DeserializeCells("{oops"));
    }

    [Fact]
    public void NaturalOrderComparesNumbersByValue()
    {
        var names = new List<string> { "Hiệu ứng 10", "Hiệu ứng 2", "Hiệu ứng 1" };
        // An ordinal sort would place "10" before "2", because '1' sorts before '2'.
        names.Sort(NaturalComparer.Instance);
        Assert.Equal(new[] { "Hiệu ứng 1", "Hiệu ứng 2", "Hiệu ứng 10" }, names);
    }
}
