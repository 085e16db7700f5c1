namespace TorreLor
{
    /// <summary>
    /// Values 0 and 3 apply to the whole agency, while 1 and 2 apply per property.
    /// </summary>
    public enum ApplyBeforeInspSetting
    {
        OfficeOff = 0, //Agency Default – Off
        PerPropertyDefaultOff = 1, //Property Default– Off
        PerPropertyDefaultOn = 2, //Property Default– On
        OfficeOn = 3 //Agency Default – On
    }
}
