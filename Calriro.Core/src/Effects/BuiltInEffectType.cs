/*
 * Lists the built-in effects, each tagged with a Description attribute that holds its display
 * text. The values are implicit, so each member's number is its position, running from 0 for the
 * first member to 34 for the last.
 */
using System.ComponentModel;

namespace Calriro.Core.Effects;

/// <summary>Runtime id of the effects shipped with the program.</summary>
public enum BuiltInEffectType
{
    /// <summary>
    /// Inserting or reordering members renumbers every member after the change, so a number stored
    /// earlier would then name a different effect.
    /// </summary>
    [Description("Sáng dần")] SangDan,
    [Description("Tối dần")] ToiDan,
    [Description("Sáng dần - Tắt dần")] SangDanTatDan,
    [Description("Dimmer chẵn - Lẻ")] DimmerChanLe,
    [Description("Dimmer từ trái")] DimmerTuTrai,
    [Description("Dimmer từ phải")] DimmerTuPhai,
    [Description("Sáng dần từ trái")] SangDanTuTrai,
    [Description("Sáng dần từ phải")] SangDanTuPhai,
    [Description("Sáng dần từ hai bên")] SangDanTuHaiBen,
    [Description("Sáng dần từ giữa")] SangDanTuGiua,
    [Description("Tắt dần từ trái")] TatDanTuTrai,
    [Description("Tắt dần từ phải")] TatDanTuPhai,
    [Description("Tắt dần từ hai bên")] TatDanTuHaiBen,
    [Description("Tắt dần từ giữa")] TatDanTuGiua,
    [Description("Chạy dồn từ trái")] ChayDonTuTrai,
    [Description("Chạy dồn từ phải")] ChayDonTuPhai,
    [Description("Chạy dồn từ hai bên")] ChayDonTuHaiBen,
    [Description("Nhấp nháy")] NhapNhay,
    [Description("Nhấp nháy Chẵn-Lẻ")] NhapNhayChanLe,
    [Description("Nhấp nháy sáng từ trái")] NhapNhaySangTuTrai,
    [Description("Nhấp nháy sáng từ phải")] NhapNhaySangTuPhai,
    [Description("Sao băng từ trái")] SaoBangTuTrai,
    [Description("Sao băng từ Phải")] SaoBangTuPhai,
    [Description("Sao băng đảo từ trái")] SaoBangDaoTuTrai,
    [Description("Sao băng đảo từ Phải")] SaoBangDaoTuPhai,
    [Description("Sáng điểm từ phải")] SangDiemTuPhai,
    [Description("Sáng điểm từ trái")] SangDiemTuTrai,
    [Description("Lượn sóng")] LuonSong,
    [Description("Viền sao băng")] VienSaoBang,
    [Description("Chạy va đập")] ChayVaDap,
    [Description("Sao lấp lánh")] SaoLapLanh,
    [Description("Nến lung linh")] NenLungLinh,
    [Description("Đường chéo")] DuongCheo,
    [Description("Sóng sin chạy")] SongSinChay,
    /// <summary>
    /// As the last member it has the value 34; members appended after it leave all existing numbers
    /// unchanged.
    /// </summary>
    [Description("Sao băng từ giữa")] SaoBangTuGiua,
}
