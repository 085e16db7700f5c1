/*
 * Setting level: None is 0, Agent is 1, Property is 2.
 */
namespace TorreLor
{
    public enum PreQualSettingType
    {
        None = 0,
        Agent = 1,
        Property = 2
    }
}
