/*
 * Reference source: Agent is 0, the default, then Private 1 and Personal 2.
 */
namespace TorreLor
{
    public enum ReferenceLandlordType
    {
        Agent = 0,
        Private = 1,
        Personal = 2
    }
}
