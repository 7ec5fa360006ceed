/*
 * Plain data classes with public get/set properties and no logic. UserTypeAPIResponse wraps a
 * status, a code and a UserTypeAPIMessage, which nests a SubscriptionInfo. Most values are
 * strings, so callers compare or parse them themselves; only code and highest_plan are ints. A
 * default-constructed instance leaves every reference property null, including subscription_info,
 * so nested access needs a null check.
 */
namespace ObriTo
{
    /// <summary>
    /// Mapped UserTypeandGroup API message
    /// </summary>
    public class UserTypeAPIMessage
    {
        public string account_Status { get; set; }
        public SubscriptionInfo subscription_info { get; set; }
        public string groupName { get; set; }
        public string ecomFlag { get; set; }
        public string parent_proxytopic { get; set; }
        public string groupId { get; set; }
        public string topic { get; set; }
        public string last_name { get; set; }
        public string userType { get; set; }
        public string first_name { get; set; }
        public string country { get; set; }
    }

    /// <summary>
    /// Mapped UserTypeandGroupAPI response
    /// </summary>
    public class UserTypeAPIResponse
    {
        //response status
        public string status { get; set; }

        //response code
        public int code { get; set; }

        //response data
        public UserTypeAPIMessage message { get; set; }
    }

    /// <summary>
    /// Mapped subscription info object
    /// </summary>
    public class SubscriptionInfo
    {
        public string type { get; set; }
        public string plan_name { get; set; }
        /// <summary>
        /// Held as a string, so callers must parse it before any numeric comparison.
        /// </summary>
        public string trialDaysLeft { get; set; }
        public string plan_typeName { get; set; }
        public string hosts_allowed { get; set; }
        /// <summary>
        /// Defaults to 0 when not set.
        /// </summary>
        public int highest_plan { get; set; }
    }
}
