namespace RalroZa.Models
{
    /// <summary>
    /// Contract for ad objects that expose a settable ad token string.
    /// </summary>
    public interface IAd
    {
        string AdToken { get; set; }
    }
}
