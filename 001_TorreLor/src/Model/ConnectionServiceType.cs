/*
 * Connection service kinds numbered 1 to 5, with None as zero, the default.
 */
using TorreLor.Model;

namespace TorreLor.Model
{
    public enum ConnectionServiceType
    {
        None = 0,
        DirectConnect = 1,
        ConnectNow = 2,
        REAConnect = 3,
        FastConnectNZ = 4,
        MoveMeIn = 5
    }
}
