namespace RalroZa.Models
{
    /// <summary>
    /// Four audio quality levels, with Default kept apart from the explicit Low, Medium and High.
    /// </summary>
    public enum AudioQualitySetting { Default, Low, Medium, High }
}
