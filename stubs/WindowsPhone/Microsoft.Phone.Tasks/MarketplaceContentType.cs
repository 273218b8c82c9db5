// Stand-in for the phone's Microsoft.Phone.Tasks.MarketplaceContentType.
namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications,
        Music,
    }
}
