/*
 * Contract for types that can report whether they count as null.
 */
namespace RalroZa.Helpers
{
    public interface INullEquivalentAware
    {
        bool IsNullEquivalent();
    }
}
