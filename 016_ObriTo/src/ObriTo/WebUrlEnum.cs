/*
 * An enum with one member, SendErrorReport, whose implicit value is zero.
 */
namespace ObriTo
{
    public enum WebUrlEnum
    {
        SendErrorReport
    }
}
