namespace RalroZa
{
    /// <summary>
    /// Station sort choices, with date as the only member.
    /// </summary>
    public enum StationSortOrder { Date }
}
