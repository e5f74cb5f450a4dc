// DeviceReply decodes the reply to a plug request. An CALRIRO exclusive card
// (sn/handshake mode) answers with a two-byte handshake, an CALRIRO
// unencrypted card (password mode) answers with the echoed eight-byte
// plug request, and a V6 card answers with its 132-byte request.
namespace Calriro.Core.Hardware;

internal static class DeviceReply
{
    // V6RequestLength is the size of the V6 plug and install reply.
    internal const int V6RequestLength = 132;

    // V6Ack is the acknowledge byte every V6 command ends with.
    internal const byte V6Ack = 0xaa;

    // IsHandshake reports whether data starts with the handshake byte
    // followed by an CALRIRO exclusive reply code or a V6 acknowledge.
    internal static bool IsHandshake(byte[] data, byte handshake)
    {
        // The second byte is accepted as 4, 5 or 6, or as the V6 acknowledge.
        return data.Length >= 2 &&
            data[0] == handshake &&
            data[1] is >= (byte)4 and <= 6 or V6Ack;
    }

    // IsPlugRequest reports whether data starts or ends with an CALRIRO
    // unencrypted card's echoed plug request.
    internal static bool IsPlugRequest(byte[] data)
    {
        // The three-byte pattern may sit at either end, so a reply with extra bytes on one side
        // still matches.
        return data.Length >= 3 && (
            data[0] == 0x88 && data[1] == V6Ack && data[2] == V6Ack ||
            data[^3] == 0x88 && data[^2] == V6Ack && data[^1] == V6Ack);
    }

    // IsCalriro reports whether data is a complete CALRIRO reply for the
    // given handshake byte.
    internal static bool IsCalriro(byte[] data, byte handshake)
    {
        return IsHandshake(data, handshake) || IsPlugRequest(data);
    }

    // IsV6 reports whether data is a complete V6 reply.
    internal static bool IsV6(byte[] data)
    {
        // A reply of exactly 132 bytes matches whatever its content, and so does any reply whose
        // first byte is the acknowledge.
        return data.Length == V6RequestLength || data.Length > 0 && data[0] == V6Ack;
    }
}
