/*
 * Two log categories: general information and method-call tracing.
 */
namespace RalroZa.Helpers
{
    public enum LogEnum
    {
        INFO,
        METHODCALLED
    }
}
