namespace Calriro.Core.Hardware;

// PortProbe reports what a port answered to an CALRIRO plug request.
public enum PortProbe
{
    NoDevice,    // nothing replied
    Device,      // an CALRIRO device answered
    /// <summary>
    /// The port cannot be used, as distinct from a port that gave no reply.
    /// </summary>
    Unusable,    // the port cannot be used
}
