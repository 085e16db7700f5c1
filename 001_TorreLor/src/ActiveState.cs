namespace TorreLor
{
    /// <summary>
    /// Values 0 to 3 are explicit, so reordering members keeps their numbers.
    /// </summary>
    public enum ActiveState
    {
        Active = 0,
        Inactive = 1,
        Unsubscribed = 2,
        Draft = 3
    }
}
