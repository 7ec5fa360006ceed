/*
 * Holds two string values, a user ID and an identifier, with no logic.
 */
namespace ObriTo
{
    public class ScheduleJALVERATwilioUser
    {
        public string twilioUserID { get; set; }
        public string twilioUserIdentifier { get; set; }
    }
}
