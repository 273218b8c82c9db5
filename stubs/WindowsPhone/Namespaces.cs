// Stand-in for the Windows Phone 8 SDK: namespaces that the code imports and uses no type of.
// Each holds an internal placeholder so that its using compiles.
namespace Windows.Phone.Speech.Recognition
{
    internal static class NamespaceHolder
    {
    }
}

namespace Windows.Storage
{
    internal static class NamespaceHolder
    {
    }
}
