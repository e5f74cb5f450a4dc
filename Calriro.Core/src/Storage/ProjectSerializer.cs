/*
 * Reads and writes the three JSON shapes of .calriro files: a project (an array of groups), a
 * single group, and a cell matrix in the CellsModel shape. It also reads v6.1 projects into
 * V6Group records that carry per-row delays. Project bytes are UTF-16 JSON text run through the
 * byte XOR, and group files are UTF-8 run through the same XOR. A v6.1 file is text whose
 * characters are XORed with V6Key before parsing. Writers build JSON through Write and a
 * Utf8JsonWriter. Readers walk a JsonDocument with the Get helpers, which fall back to 0, false or
 * null when a key is absent or has the wrong kind, rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Calriro.Core.Models;

namespace Calriro.Core.Storage;

/// <summary>
/// Đọc/ghi các loại file .calriro dạng JSON:
/// project (danh sách nhóm), nhóm đơn lẻ, và ma trận ô.
/// Tên trường Json là hợp đồng với file đang dùng — bao gồm cả vết gốc
/// (<c>_value</c>) và <c>DataString</c>.
/// </summary>
public static class ProjectSerializer
{
    /// <summary>Mã hóa project để ghi ra đĩa.</summary>
    public static byte[] EncodeProject(IEnumerable<GroupModel> groups)
        => XorCipher.Apply(Encoding.Unicode.GetBytes(SerializeGroups(groups)));

    /// <summary>
    /// Reverses EncodeProject: the XOR runs first because it is its own inverse, then the bytes are
    /// read as UTF-16 little-endian. A group file decoded here would come out garbled, because
    /// group files are UTF-8.
    /// </summary>
    public static List<GroupModel> DecodeProject(byte[] fileData)
        => DeserializeGroups(Encoding.Unicode.GetString(XorCipher.Apply(fileData)));

    /// <summary>
    /// Group files use UTF-8, not the UTF-16 of project files, so this must stay paired with
    /// DecodeGroupFile.
    /// </summary>
    public static byte[] EncodeGroupFile(GroupModel group)
        => XorCipher.Apply(Encoding.UTF8.GetBytes(SerializeGroup(group)));

    /// <summary>
    /// TrimStart removes a leading byte-order-mark character that can remain after decoding, so
    /// that parsing starts at the JSON root.
    /// </summary>
    public static GroupModel DecodeGroupFile(byte[] fileData)
        => DeserializeGroup(Encoding.UTF8.GetString(XorCipher.Apply(fileData)).TrimStart('\uFEFF'));

    /// <summary>
    /// Overwrites any existing file at path with the encoded bytes.
    /// </summary>
    public static void SaveProject(string path, IEnumerable<GroupModel> groups) =>
        File.WriteAllBytes(path, EncodeProject(groups));

    public static List<GroupModel> LoadProject(string path) => DecodeProject(File.ReadAllBytes(path));

    // ------------------------------------------------------------ project v6.1

    /// <summary>
    /// Project v6.1: văn bản mã hóa bằng XOR từng ký tự với khóa v6.1.
    /// Mỗi nhóm mang matrix + mảng Delay theo hàng.
    /// </summary>
    public static List<V6Group> LoadV6Project(string path) => DecodeV6(File.ReadAllText(path));

    /// <summary>
    /// XORs every character of the text with V6Key, parses the result, and builds one group per
    /// entry of Data with a single effect holding the matrix.
    /// </summary>
    public static List<V6Group> DecodeV6(string fileText)
    {
        using JsonDocument doc = JsonDocument.Parse(XorCipher.Apply(fileText, XorCipher.V6Key), s_readerOptions);
        JsonElement root = doc.RootElement;
        // The loop count comes from GroupCount. A missing GroupCount gives 0 and an empty list.
        int groupCount = GetInt(root, "GroupCount");
        JsonElement? data = Get(root, "Data");

        var result = new List<V6Group>(groupCount);
        for (int i = 0; i < groupCount; i++)
        {
            JsonElement raw = data.Value[i];
            int cols = GetInt(raw, "SoCot");
            int rows = GetInt(raw, "SoHang");
            // Value and Delay can each be a Base64 string or a number array. When a key is missing
            // or has another kind, the array is empty.
            byte[] matrix = GetBytes(Get(raw, "Value")) ?? Array.Empty<byte>();
            byte[] delay = GetBytes(Get(raw, "Delay")) ?? Array.Empty<byte>();

            // The second argument fills the same slot that ReadGroup fills from GroupDelay, so
            // every v6.1 group is created with it set to true.
            var group = new GroupModel(cols, true);
            var cells = new CellMatrix(rows, cols);
            // Copies only as many bytes as both the file and the rows × columns matrix hold. For a
            // 3×4 matrix (12 cells) and 10 bytes, cells 10 and 11 keep what the new CellMatrix
            // held.
            for (int k = 0; k < matrix.Length && k < cells.Data.Length; k++)
                cells.Data[k] = matrix[k];
            group.Effects.Add(new EffectModel(cells));

            // The Delay bytes stay outside the group as the row delays of the record.
            result.Add(new V6Group(group, delay));
        }
        return result;
    }

    // ------------------------------------------------------------ runtime JSON

    public static string SerializeGroups(IEnumerable<GroupModel> groups) => Write(w =>
    {
        w.WriteStartArray();
        foreach (GroupModel group in groups) WriteGroup(w, group);
        w.WriteEndArray();
    });

    public static string SerializeGroup(GroupModel group) => Write(w => WriteGroup(w, group));

    public static List<GroupModel> DeserializeGroups(string json)
    {
        using JsonDocument doc = JsonDocument.Parse(json, s_readerOptions);
        // The root must be an array. Malformed JSON has already thrown JsonException from Parse.
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            throw new InvalidDataException("Dữ liệu không phải danh sách nhóm.");
        return doc.RootElement.EnumerateArray().Select(ReadGroup).ToList();
    }

    public static GroupModel DeserializeGroup(string json)
    {
        using JsonDocument doc = JsonDocument.Parse(json, s_readerOptions);
        if (doc.RootElement.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Dữ liệu không phải một nhóm.");
        return ReadGroup(doc.RootElement);
    }

    /// <summary>
    /// The property names and their order form the file format that ReadGroup and existing files
    /// expect.
    /// </summary>
    private static void WriteGroup(Utf8JsonWriter w, GroupModel group)
    {
        w.WriteStartObject();
        w.WriteString("GroupName", group.GroupName);
        w.WriteBoolean("Selected", group.Selected);
        // A null array is written as a JSON null, and any other array as Base64. GetBytes reads
        // both forms back.
        WriteBase64OrNull(w, "Repeats", group.Repeats);

        w.WriteStartArray("GroupSpans");
        foreach (GroupSpan span in group.GroupSpans)
        {
            w.WriteStartObject();
            w.WriteNumber("StartIndex", span.StartIndex);
            w.WriteNumber("EndIndex", span.EndIndex);
            w.WriteNumber("Repeat", span.Repeat);
            w.WriteEndObject();
        }
        w.WriteEndArray();

        w.WriteBoolean("SpansSaved", group.SpansSaved);
        WriteBase64OrNull(w, "Delays", group.Delays);
        w.WriteBoolean("GroupDelay", group.GroupDelay);
        w.WriteNumber("ColumnCount", group.ColumnCount);

        w.WriteStartArray("Effects");
        foreach (EffectModel effect in group.Effects) WriteEffect(w, effect);
        w.WriteEndArray();

        w.WriteEndObject();
    }

    /// <summary>
    /// The matrix is written twice, as _value and as Value, with the same dense content. ReadGroup
    /// prefers Value.
    /// </summary>
    private static void WriteEffect(Utf8JsonWriter w, EffectModel effect)
    {
        w.WriteStartObject();
        w.WritePropertyName("_value");
        WriteMatrix(w, effect.Value, zeroNulls: true); // vết gốc: wire-compat, luôn đặc
        WriteBase64OrNull(w, "Delays", effect.Delays);
        w.WritePropertyName("Value");
        WriteMatrix(w, effect.Value, zeroNulls: true);
        w.WriteNumber("Columns", effect.Columns);
        w.WriteNumber("RepeatCount", effect.RepeatCount);
        w.WriteNumber("Delay", effect.Delay);
        w.WriteNumber("DelaySwitchEffect", effect.DelaySwitchEffect);
        w.WriteString("EffectName", effect.EffectName);
        w.WriteNumber("DisplayFromRow", effect.DisplayFromRow);
        w.WriteEndObject();
    }

    /// <summary>
    /// Nulls become 0 in the byte copy. With zeroNulls set, Data holds only numbers and DataString
    /// is the UTF-8 reading of those bytes. Without it, nulls stay as JSON null and DataString is
    /// empty.
    /// </summary>
    private static void WriteMatrix(Utf8JsonWriter w, CellMatrix matrix, bool zeroNulls)
    {
        byte?[] data = matrix.Data;
        var bytes = new byte[data.Length];
        for (int i = 0; i < data.Length; i++) bytes[i] = data[i] ?? 0;

        w.WriteStartObject();
        w.WriteString("DataString", zeroNulls ? Encoding.UTF8.GetString(bytes) : string.Empty);
        w.WriteStartArray("Data");
        for (int i = 0; i < data.Length; i++)
        {
            if (zeroNulls || data[i] is not null) w.WriteNumberValue(bytes[i]);
            else w.WriteNullValue();
        }
        w.WriteEndArray();
        // IsEmpty is written for the format only; ReadMatrix does not read it back.
        w.WriteBoolean("IsEmpty", matrix.IsEmpty);
        w.WriteNumber("RowCount", matrix.RowCount);
        w.WriteNumber("ColumnCount", matrix.ColumnCount);
        w.WriteEndObject();
    }

    /// <summary>
    /// Missing group fields take their defaults: 0 columns, false flags, and null names and byte
    /// arrays.
    /// </summary>
    private static GroupModel ReadGroup(JsonElement e)
    {
        var group = new GroupModel(GetInt(e, "ColumnCount"), GetBool(e, "GroupDelay"))
        {
            GroupName = GetString(e, "GroupName"),
            Selected = GetBool(e, "Selected"),
            Repeats = GetBytes(Get(e, "Repeats")),
            Delays = GetBytes(Get(e, "Delays")),
            SpansSaved = GetBool(e, "SpansSaved"),
        };

        if (Get(e, "GroupSpans") is { ValueKind: JsonValueKind.Array } spans)
            foreach (JsonElement span in spans.EnumerateArray())
                group.GroupSpans.Add(new GroupSpan(GetInt(span, "StartIndex"), GetInt(span, "EndIndex"))
                {
                    Repeat = GetInt(span, "Repeat", 1),
                });

        if (Get(e, "Effects") is { ValueKind: JsonValueKind.Array } effects)
            foreach (JsonElement raw in effects.EnumerateArray())
            {
                if (raw.ValueKind != JsonValueKind.Object) continue;
                // Ưu tiên ma trận sạch; không có thì dùng vết gốc.
                JsonElement? source = Get(raw, "Value") ?? Get(raw, "_value");
                CellMatrix matrix = source is { ValueKind: JsonValueKind.Object } v
                    ? ReadMatrix(v)
                    : new CellMatrix(0, group.ColumnCount);

                // The default is the matrix's own column count, so an absent Columns leaves the
                // matrix unchanged. Only a differing value is assigned.
                int columns = GetInt(raw, "Columns", matrix.ColumnCount);
                if (columns != matrix.ColumnCount) matrix.ColumnCount = columns;

                group.Effects.Add(new EffectModel(matrix)
                {
                    Delays = GetBytes(Get(raw, "Delays")),
                    RepeatCount = GetInt(raw, "RepeatCount", 1),
                    Delay = GetInt(raw, "Delay"),
                    DelaySwitchEffect = GetInt(raw, "DelaySwitchEffect"),
                    EffectName = GetString(raw, "EffectName"),
                    DisplayFromRow = GetInt(raw, "DisplayFromRow"),
                });
            }
        return group;
    }

    /// <summary>
    /// Negative counts are clamped to 0. Data is used only when its length equals rows × columns;
    /// otherwise the DataString bytes are used; otherwise the cells stay as created. For 2×3, a
    /// Data array of 5 falls through to DataString.
    /// </summary>
    private static CellMatrix ReadMatrix(JsonElement e)
    {
        int rows = Math.Max(0, GetInt(e, "RowCount"));
        int columns = Math.Max(0, GetInt(e, "ColumnCount"));
        var matrix = new CellMatrix(rows, columns);
        int length = rows * columns;

        // Phần tử không phải số trong Data thành ô null.
        if (Get(e, "Data") is { ValueKind: JsonValueKind.Array } arr && arr.GetArrayLength() == length)
        {
            int i = 0;
            foreach (JsonElement v in arr.EnumerateArray())
                matrix.Data[i++] = v.ValueKind == JsonValueKind.Number ? (byte)v.GetInt32() : null;
        }
        else if (GetString(e, "DataString") is { Length: > 0 } dataString)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(dataString);
            for (int i = 0; i < bytes.Length && i < length; i++) matrix.Data[i] = bytes[i];
        }
        return matrix;
    }

    // ------------------------------------------------------------ CellsModel

    /// <summary>CellsModel: cùng hình chiếu matrix nhưng <c>Data</c> là null khi không có.</summary>
    public static string SerializeCells(CellMatrix cells) => Write(w =>
    {
        w.WriteStartObject();
        w.WriteStartArray("Data");
        foreach (byte? cell in cells.Data)
        {
            if (cell is { } v) w.WriteNumberValue(v);
            else w.WriteNullValue();
        }
        w.WriteEndArray();
        w.WriteNumber("RowCount", cells.RowCount);
        w.WriteNumber("ColCount", cells.ColumnCount);
        w.WriteString("DataString", string.Empty);
        w.WriteEndObject();
    });

    /// <summary>null nếu hỏng (tương đương <c>Deserialize&lt;CellsModel&gt;</c> trả null).</summary>
    public static CellMatrix? DeserializeCells(string json)
    {
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json, s_readerOptions);
            JsonElement root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object || Get(root, "ColCount") is null) return null;

            int rows = GetInt(root, "RowCount");
            int columns = GetInt(root, "ColCount");
            if (rows <= 0 || columns <= 0) return null;

            var cells = new CellMatrix(rows, columns);
            if (Get(root, "Data") is { ValueKind: JsonValueKind.Array } arr)
            {
                int i = 0;
                foreach (JsonElement v in arr.EnumerateArray())
                {
                    // Extra Data entries are ignored. A short Data array leaves the remaining
                    // cells as created.
                    if (i >= cells.Data.Length) break;
                    cells.Data[i++] = v.ValueKind == JsonValueKind.Number ? (byte)v.GetInt32() : null;
                }
            }
            return cells;
        }
        catch (JsonException) { return null; }
    }

    // ------------------------------------------------------------ helpers

    private static readonly JsonWriterOptions s_writerOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>
    /// Every parser here accepts trailing commas and skips comments.
    /// </summary>
    private static readonly JsonDocumentOptions s_readerOptions = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };

    /// <summary>
    /// The writer must be disposed, which flushes it, before the buffer is read. GetBuffer avoids a
    /// copy, and the stream Length bounds the valid part.
    /// </summary>
    private static string Write(Action<Utf8JsonWriter> body)
    {
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, s_writerOptions))
            body(writer);
        return Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
    }

    private static void WriteBase64OrNull(Utf8JsonWriter w, string name, byte[]? value)
    {
        // The property is written as an explicit null rather than left out.
        if (value is null) { w.WriteNull(name); return; }
        w.WriteBase64String(name, value);
    }

    // Tra key: khớp chính xác trước, không có thì không phân biệt hoa thường.
    private static JsonElement? Get(JsonElement e, string name)
    {
        // Any non-object input returns null, so callers can pass elements of any kind.
        if (e.ValueKind != JsonValueKind.Object) return null;
        if (e.TryGetProperty(name, out JsonElement exact)) return exact;
        // Only after an exact match fails, the first property matching case-insensitively in
        // document order is used.
        foreach (JsonProperty p in e.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
        return null;
    }

    /// <summary>
    /// A non-number value, or a number that does not fit in an int, gives the fallback. For
    /// example, the string "5" gives 0.
    /// </summary>
    private static int GetInt(JsonElement e, string name, int fallback = 0) =>
        Get(e, name) is { ValueKind: JsonValueKind.Number } v && v.TryGetInt32(out int r) ? r : fallback;

    /// <summary>
    /// Only a literal JSON true counts, so the string "true" reads as false.
    /// </summary>
    private static bool GetBool(JsonElement e, string name) =>
        Get(e, name) is { ValueKind: JsonValueKind.True };

    private static string? GetString(JsonElement e, string name) =>
        Get(e, name) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;

    /// <summary>Mọi dạng byte trên đĩa: chuỗi Base64 hoặc mảng số nguyên.</summary>
    private static byte[]? GetBytes(JsonElement? element)
    {
        // Non-number array entries become 0, so [1,"x",3] gives {1,0,3}. Invalid Base64 and any
        // other kind give null.
        if (element is not { } e) return null;
        return e.ValueKind switch
        {
            JsonValueKind.Array => e.EnumerateArray()
                .Select(x => x.ValueKind == JsonValueKind.Number ? (byte)x.GetInt32() : (byte)0).ToArray(),
            JsonValueKind.String => e.TryGetBytesFromBase64(out byte[]? bytes) ? bytes : null,
            _ => null,
        };
    }
}
