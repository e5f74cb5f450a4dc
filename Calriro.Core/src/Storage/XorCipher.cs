using System;
using System.Linq;
using System.Text;

namespace Calriro.Core.Storage;

/// <summary>
/// Mã hóa XOR dùng cho các file .calriro.
///
/// Đây là mã hóa chống tò mò, không phải bảo mật — khóa nằm trong dll.
/// Hai khóa, hai định dạng: file project/nhóm dùng <see cref="DataKey"/> trên byte,
/// project v6.1 dùng <see cref="V6Key"/> trên từng ký tự của văn bản.
/// </summary>
public static class XorCipher
{
    /// <summary>Khóa cho file project, nhóm và ma trận.</summary>
    public const string DataKey = "DATA_KEY_PLACEHOLDER";

    /// <summary>Khóa văn bản project v6.1.</summary>
    public const string V6Key = "V6_KEY_PLACEHOLDER";

    /// <summary>Đối xứng: hai lần qua bằng chính nó là đồng nhất.</summary>
    public static byte[] Apply(ReadOnlySpan<byte> data)
    {
        // The key repeats every key length, and since x ^ k ^ k = x, one call both encodes and
        // decodes.
        var result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
            result[i] = (byte)(data[i] ^ s_dataKeyBytes[i % s_dataKeyBytes.Length]);
        return result;
    }

    /// <summary>XOR từng char 16-bit của văn bản với khóa.</summary>
    public static string Apply(string text, string key)
    {
        var result = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
            result.Append((char)(text[i] ^ key[i % key.Length]));
        return result.ToString();
    }

    /// <summary>
    /// Only the low 8 bits of each key char are kept.
    /// </summary>
    private static readonly byte[] s_dataKeyBytes = DataKey.Select(c => (byte)c).ToArray();
}
