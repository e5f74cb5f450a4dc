using Calriro.Core.Models;

#pragma warning disable CA1819 // Properties return arrays.
namespace Calriro.Core.Storage;

/// <summary>
/// Một nhóm đọc từ project v6.1 cũ, kèm mảng Delay theo hàng.
/// </summary>
public sealed record V6Group(GroupModel Group, byte[] RowDelays);
