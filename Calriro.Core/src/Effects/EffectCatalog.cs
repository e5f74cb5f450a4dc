/*
 * Keeps the list of built-in effects shown in the UI and the factory that turns an effect type
 * into a configured effect object. The grouped type table is flattened once, on the first read of
 * All, into records. Each record's Index is its position in the flat list and its name comes from
 * the enum's Description attribute. Create works apart from the list: it maps each type to a
 * concrete effect class with fixed starting parameters for the given column count. Every type in
 * the table has a case in Create.
 */
using System.ComponentModel;
using System.Reflection;

namespace Calriro.Core.Effects;

/// <summary>
/// Metadata hiệu ứng dùng cho UI.
/// </summary>
public sealed record EffectInfo(
    BuiltInEffectType Type,
    string Name,
    string Group,
    int Index);

/// <summary>
/// Danh mục và factory hiệu ứng mặc định.
/// </summary>
public static class EffectCatalog
{
    public const int LegacyCount = 30;

    /// <summary>
    /// The order of the groups and of the types inside each group sets Index and display order. For
    /// example, SangDanTuTrai gets Index 6 because the Dimmer group holds six types before it.
    /// Moving one entry renumbers every later one.
    /// </summary>
    private static readonly (string Group, BuiltInEffectType[] Types)[] s_groups =
    [
        ("Dimmer", [BuiltInEffectType.SangDan, BuiltInEffectType.ToiDan,
            BuiltInEffectType.SangDanTatDan, BuiltInEffectType.DimmerChanLe,
            BuiltInEffectType.DimmerTuTrai, BuiltInEffectType.DimmerTuPhai]),
        ("Sáng dần", [
            BuiltInEffectType.SangDanTuTrai, BuiltInEffectType.SangDanTuPhai,
            BuiltInEffectType.SangDanTuHaiBen, BuiltInEffectType.SangDanTuGiua]),
        ("Tắt dần", [
            BuiltInEffectType.TatDanTuTrai, BuiltInEffectType.TatDanTuPhai,
            BuiltInEffectType.TatDanTuHaiBen, BuiltInEffectType.TatDanTuGiua]),
        ("Chạy dồn", [
            BuiltInEffectType.ChayDonTuTrai, BuiltInEffectType.ChayDonTuPhai,
            BuiltInEffectType.ChayDonTuHaiBen, BuiltInEffectType.DuongCheo]),
        ("Nhấp nháy", [
            BuiltInEffectType.NhapNhay, BuiltInEffectType.NhapNhayChanLe,
            BuiltInEffectType.NhapNhaySangTuTrai, BuiltInEffectType.NhapNhaySangTuPhai]),
        ("Sao băng", [
            BuiltInEffectType.SaoBangTuTrai, BuiltInEffectType.SaoBangTuPhai,
            BuiltInEffectType.SaoBangDaoTuTrai, BuiltInEffectType.SaoBangDaoTuPhai,
            BuiltInEffectType.SaoBangTuGiua, BuiltInEffectType.SongSinChay]),
        ("Khác", [BuiltInEffectType.SangDiemTuPhai, BuiltInEffectType.SangDiemTuTrai,
            BuiltInEffectType.LuonSong, BuiltInEffectType.VienSaoBang,
            BuiltInEffectType.ChayVaDap]),
        ("Ngẫu nhiên", [
            BuiltInEffectType.SaoLapLanh,
            BuiltInEffectType.NenLungLinh])
    ];

    /// <summary>
    /// Lazy runs BuildList once, on the first read of All, and later reads return the same list.
    /// Its default thread-safety mode keeps this to a single run even when several threads read All
    /// for the first time at once.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<EffectInfo>> s_all = new(BuildList);

    public static IReadOnlyList<EffectInfo> All => s_all.Value;

    private static IReadOnlyList<EffectInfo> BuildList()
    {
        var result = new List<EffectInfo>();
        foreach (var (group, types) in s_groups)
        {
            foreach (var type in types)
            {
                // result.Count before the add is a zero-based running index across all groups, not
                // a position within one group.
                result.Add(new EffectInfo(type, DescriptionOf(type), group, result.Count));
            }
        }
        return result;
    }

    /// <summary>
    /// Ten hien thi lay tu [Description] tren enum (xem BuiltInEffectType), de doi ten ma khong
    /// phai cap nhat tu dien o cho khac.
    /// </summary>
    private static string DescriptionOf(BuiltInEffectType type)
    {
        // The enum value's name finds its field, so the Description attribute can be read by
        // reflection.
        var field = typeof(BuiltInEffectType).GetField(type.ToString())!;
        // A member without a Description uses its identifier as the display name.
        return field.GetCustomAttribute<DescriptionAttribute>()?.Description
               ?? type.ToString();
    }

    /// <summary>
    /// Returns a new instance on every call, so a caller can change its properties without touching
    /// effects created earlier.
    /// </summary>
    public static BuiltInEffect Create(BuiltInEffectType type, int columnCount)
    {
        // Each arm sets that effect's defaults. For example, the three fades use levels 0 to 15
        // with step 1, and the two Dao meteors add spacing 1 and a reversed tail. Any value not
        // listed throws ArgumentOutOfRangeException instead of returning null.
        return type switch
        {
            BuiltInEffectType.SangDan => new DimmerEffect(columnCount, DimmerMode.FadeIn, 0, 15, 1),
            BuiltInEffectType.ToiDan => new DimmerEffect(columnCount, DimmerMode.FadeOut, 0, 15, 1),
            BuiltInEffectType.SangDanTatDan => new DimmerEffect(columnCount, DimmerMode.FadeInOut, 0, 15, 1),
            BuiltInEffectType.DimmerChanLe => new DimmerAlternateEffect(columnCount),
            BuiltInEffectType.DimmerTuTrai => new DimmerSweepEffect(columnCount, false),
            BuiltInEffectType.DimmerTuPhai => new DimmerSweepEffect(columnCount, true),
            BuiltInEffectType.SangDanTuTrai => new WipeOnEffect(columnCount, WipeDirection.FromLeft, 0, 15),
            BuiltInEffectType.SangDanTuPhai => new WipeOnEffect(columnCount, WipeDirection.FromRight, 0, 15),
            BuiltInEffectType.SangDanTuGiua => new WipeOnEffect(columnCount, WipeDirection.FromCenter, 0, 15),
            BuiltInEffectType.SangDanTuHaiBen => new WipeOnEffect(columnCount, WipeDirection.FromBothSides, 0, 15),
            BuiltInEffectType.TatDanTuTrai => new WipeOffEffect(columnCount, WipeDirection.FromLeft, 0, 15),
            BuiltInEffectType.TatDanTuPhai => new WipeOffEffect(columnCount, WipeDirection.FromRight, 0, 15),
            BuiltInEffectType.TatDanTuGiua => new WipeOffEffect(columnCount, WipeDirection.FromCenter, 0, 15),
            BuiltInEffectType.TatDanTuHaiBen => new WipeOffEffect(columnCount, WipeDirection.FromBothSides, 0, 15),
            BuiltInEffectType.ChayDonTuTrai => new StackEffect(columnCount, StackDirection.FromLeft, 0, 15, true, 4),
            BuiltInEffectType.ChayDonTuPhai => new StackEffect(columnCount, StackDirection.FromRight, 0, 15, true, 4),
            BuiltInEffectType.ChayDonTuHaiBen => new StackEffect(columnCount, StackDirection.FromBothSides, 0, 15, true, 4),
            BuiltInEffectType.DuongCheo => new DiagonalEffect(columnCount, 0, 15, 3, 4, false),
            BuiltInEffectType.NhapNhay => new BlinkEffect(columnCount, 0, 15, 2),
            BuiltInEffectType.NhapNhayChanLe => new BlinkAlternateEffect(columnCount, 0, 15, 2, 0),
            BuiltInEffectType.NhapNhaySangTuTrai => new BlinkSweepEffect(columnCount, false, 0, 15, 10),
            BuiltInEffectType.NhapNhaySangTuPhai => new BlinkSweepEffect(columnCount, true, 0, 15, 5),
            BuiltInEffectType.SaoBangTuTrai => new MeteorEffect(columnCount, true),
            BuiltInEffectType.SaoBangTuPhai => new MeteorEffect(columnCount, false),
            BuiltInEffectType.SaoBangDaoTuTrai => new MeteorEffect(columnCount, true, spacing: 1, reverseTail: true),
            BuiltInEffectType.SaoBangDaoTuPhai => new MeteorEffect(columnCount, false, spacing: 1, reverseTail: true),
            BuiltInEffectType.SaoBangTuGiua => new SymmetricMeteorEffect(columnCount),
            BuiltInEffectType.SongSinChay => new SineChaseEffect(columnCount),
            BuiltInEffectType.SangDiemTuPhai => new DotSweepEffect(columnCount, true),
            BuiltInEffectType.SangDiemTuTrai => new DotSweepEffect(columnCount, false),
            BuiltInEffectType.LuonSong => new WaveEffect(columnCount),
            BuiltInEffectType.VienSaoBang => new RotatingGradientEffect(columnCount),
            BuiltInEffectType.ChayVaDap => new BounceEffect(columnCount, 0, 15, 6),
            BuiltInEffectType.SaoLapLanh => new TwinkleEffect(columnCount),
            BuiltInEffectType.NenLungLinh => new CandleEffect(columnCount),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Hiệu ứng không tồn tại.")
        };
    }
}
