namespace TorreLor
{
    /// <summary>
    /// Values 0 to 2 are explicit, so reordering members keeps their numbers.
    /// </summary>
    public enum ActiveState
    {
        Active = 0,
        Inactive = 1,
        Unsubscribed = 2
    }
}
