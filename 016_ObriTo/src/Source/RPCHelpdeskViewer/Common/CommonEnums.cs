/*
 * Three severity levels for a notification: information, warning and error.
 */
namespace ObriTo
{
    public enum NotificationType
    {
        Information,

        Warning,

        Error
    }
}
